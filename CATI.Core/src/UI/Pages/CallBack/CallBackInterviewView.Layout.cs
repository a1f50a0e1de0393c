/*
 * Builds the callback page in code as a three-row grid: a banner, a poll-title band, and a
 * scrolling body with call details, notes, a prompt and a resume button. Nearly all text comes
 * from bindings on the binding context. Helper methods place detail labels in the details grid and
 * find styles and colours in the page's resources first, then the application's.
 */
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.Common.ExtensionsXaml;
using GarmeRia.Package.Translator;
using System;
using Xamarin.Forms.Xaml;
using GarmeRia.Mobile.Web;
using Xamarin.Forms;
using CATI.Core.UI.Components;
using CATI.Core.Resources.Fonts;

namespace CATI.Core.UI.Pages.CallBack
{
    public partial class CallBackInterviewView
    {
        /// <summary>
        /// The call line has two alternatives, switched by "ShowNumer". When it is false, one label
        /// spans both columns and shows type and value as formatted spans. When it is true,
        /// separate type and value labels show. Tapping either runs DialerClickedCommand.
        /// </summary>
        private void InitializeComponent()
        {
            var isFalse = new IsFalse();

            this.SetBinding(VisualElement.FlowDirectionProperty, "FlowDirection");
            Style = (Style)FindResource("MainGrid");

            Resources.Add("IsEqual", new Equal());
            Resources.Add("NotEqual", new NotEqual());
            Resources.Add("IsFalse", isFalse);
            Resources.Add("NullOrEmpty", new IsNullOrEmpty());
            Resources.Add("NotNullOrEmpty", new IsNotNullOrEmpty());

            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            string regularFont = ProvideString(new SourceSansProFontPath());
            string boldFont = ProvideString(new SourceSansProBoldFontPath());
            string italicFont = ProvideString(new SourceSansProItalicFontPath());
            var primaryBlack = (Color)FindResource("PrimaryBlack");
            var primaryBlue = (Color)FindResource("PrimaryQuaviVioBlue");

            // Banner
            var banner = new BannerTitle
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                ReloadVisible = false,
                Title = ProvideString(new TranslateString { Key = "survey.call_dispo_call_back", DefaultText = "Call Back" })
            };
            Grid.SetRow(banner, 0);
            Grid.SetColumn(banner, 0);
            Children.Add(banner);

            // Survey title
            var pollTitleLabel = new Label
            {
                Margin = new Thickness(10, 5),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = boldFont,
                TextColor = (Color)FindResource("PrimaryWhite")
            };
            pollTitleLabel.SetBinding(Label.TextProperty, "Poll.Title");

            var pollTitleHolder = new AtLeastHeightView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start
            };
            pollTitleHolder.SetValue(AtLeastHeightView.AtLeastProperty, 40d);
            pollTitleHolder.SetValue(AtLeastHeightView.BodyProperty, pollTitleLabel);

            var pollTitleView = new ContentView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = primaryBlue,
                Content = pollTitleHolder
            };
            Grid.SetRow(pollTitleView, 1);
            Grid.SetColumn(pollTitleView, 0);
            Children.Add(pollTitleView);

            // Callback details
            var detailsGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start
            };
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            AddSpacer(detailsGrid, 0);

            var callTypeSpan = new Span { FontFamily = boldFont };
            callTypeSpan.SetBinding(Span.TextProperty, "CallTypeDisplay");
            var separatorSpan = new Span { FontFamily = boldFont, Text = " " };
            var callValueSpan = new Span { FontFamily = regularFont };
            callValueSpan.SetBinding(Span.TextProperty, "CallValue");
            callValueSpan.SetBinding(Span.TextDecorationsProperty, "LinkDecorations");
            var callText = new FormattedString();
            callText.Spans.Add(callTypeSpan);
            callText.Spans.Add(separatorSpan);
            callText.Spans.Add(callValueSpan);

            var hiddenNumberLabel = CreateDetailLabel(0, 0, regularFont, primaryBlack);
            Grid.SetColumnSpan(hiddenNumberLabel, 2);
            hiddenNumberLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowNumer", converter: isFalse));
            hiddenNumberLabel.LineBreakMode = LineBreakMode.TailTruncation;
            hiddenNumberLabel.FormattedText = callText;
            var hiddenNumberTap = new TapGestureRecognizer();
            hiddenNumberTap.SetBinding(TapGestureRecognizer.CommandProperty, "DialerClickedCommand");
            hiddenNumberLabel.GestureRecognizers.Add(hiddenNumberTap);
            detailsGrid.Children.Add(hiddenNumberLabel);

            var callTypeLabel = CreateDetailLabel(0, 0, regularFont, primaryBlack);
            callTypeLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowNumer");
            callTypeLabel.SetBinding(Label.TextProperty, "CallTypeDisplay");
            detailsGrid.Children.Add(callTypeLabel);

            var callValueLabel = CreateDetailLabel(0, 1, boldFont, primaryBlue);
            callValueLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowNumer");
            callValueLabel.SetBinding(Label.TextProperty, "CallValue");
            callValueLabel.SetBinding(Label.TextDecorationsProperty, "LinkDecorations");
            var callValueTap = new TapGestureRecognizer();
            callValueTap.SetBinding(TapGestureRecognizer.CommandProperty, "DialerClickedCommand");
            callValueLabel.GestureRecognizers.Add(callValueTap);
            detailsGrid.Children.Add(callValueLabel);

            AddSpacer(detailsGrid, 2);

            var dateTitleLabel = CreateDetailLabel(2, 0, regularFont, primaryBlack);
            dateTitleLabel.Text = ProvideString(new TranslateString { Key = "callback.call_back_date", DefaultText = "Call Back Date:" });
            detailsGrid.Children.Add(dateTitleLabel);

            var dateLabel = CreateDetailLabel(2, 1, boldFont, primaryBlack);
            dateLabel.SetBinding(Label.TextProperty, new Binding("CallbackDateTimeLocal", stringFormat: "{0:yyyy/MM/dd}"));
            detailsGrid.Children.Add(dateLabel);

            AddSpacer(detailsGrid, 3);

            var timeTitleLabel = CreateDetailLabel(3, 0, regularFont, primaryBlack);
            timeTitleLabel.Text = ProvideString(new TranslateString { Key = "callback.call_back_time", DefaultText = "Call Back Time:" });
            detailsGrid.Children.Add(timeTitleLabel);

            var timeLabel = CreateDetailLabel(3, 1, boldFont, primaryBlack);
            timeLabel.SetBinding(Label.TextProperty, new Binding("CallbackDateTimeLocal", stringFormat: "{0:hh:mm tt}"));
            detailsGrid.Children.Add(timeLabel);

            // Notes
            var notesGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start
            };
            notesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            notesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            notesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var notesTitleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                FontSize = 16,
                FontFamily = boldFont,
                TextColor = primaryBlue,
                Text = ProvideString(new TranslateString { Key = "common.notes_title", DefaultText = "Notes:" })
            };
            Grid.SetRow(notesTitleLabel, 0);
            Grid.SetColumn(notesTitleLabel, 0);
            notesGrid.Children.Add(notesTitleLabel);

            var notesLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                FontSize = 16,
                FontFamily = italicFont,
                TextColor = primaryBlack
            };
            notesLabel.SetBinding(Label.TextProperty, "Notes");
            Grid.SetRow(notesLabel, 1);
            Grid.SetColumn(notesLabel, 0);
            notesGrid.Children.Add(notesLabel);

            // Prompt
            var promptGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = (Color)FindResource("SecondaryLightBlue")
            };
            promptGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            promptGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            promptGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var promptIcon = new Label
            {
                Style = (Style)FindResource("FooterIcon"),
                Text = global::CATI.Core.Resources.Fonts.CATI.Font.MenuItemCallback
            };
            var promptIconFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                HeightRequest = 40,
                CornerRadius = 30f,
                Padding = new Thickness(0),
                Margin = new Thickness(10),
                BackgroundColor = primaryBlue,
                Content = promptIcon
            };
            Grid.SetRow(promptIconFrame, 0);
            Grid.SetColumn(promptIconFrame, 0);
            promptGrid.Children.Add(promptIconFrame);

            var promptLabel = new Label
            {
                Margin = new Thickness(5),
                FontSize = 16,
                TextColor = primaryBlack
            };
            promptLabel.SetBinding(Label.TextProperty, "Prompt");
            Grid.SetRow(promptLabel, 0);
            Grid.SetColumn(promptLabel, 1);
            promptGrid.Children.Add(promptLabel);

            // Resume
            var resumeButton = new Button
            {
                Style = (Style)FindResource("ButtonProceed"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Text = ProvideString(new TranslateString { Key = "survey.resume_survey", DefaultText = "Resume Survey" })
            };
            resumeButton.SetBinding(Button.CommandProperty, "ResumeCommand");

            var body = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(20),
                Spacing = 20
            };
            body.Children.Add(detailsGrid);
            body.Children.Add(notesGrid);
            body.Children.Add(promptGrid);
            body.Children.Add(new ContentView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 40
            });
            body.Children.Add(resumeButton);

            var scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Content = body
            };
            Grid.SetRow(scrollView, 2);
            Grid.SetColumn(scrollView, 0);
            Children.Add(scrollView);
        }

        private static void AddSpacer(Grid grid, int row)
        {
            var spacer = new ContentView
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 120
            };
            Grid.SetRow(spacer, row);
            Grid.SetColumn(spacer, 0);
            grid.Children.Add(spacer);
        }

        private static Label CreateDetailLabel(int row, int column, string fontFamily, Color textColor)
        {
            var label = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = 16,
                FontFamily = fontFamily,
                TextColor = textColor
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            return label;
        }

        private static string ProvideString(IMarkupExtension extension)
        {
            return (string)extension.ProvideValue(null);
        }

        /// <summary>
        /// Returns null when neither dictionary holds the key, so keys that callers cast to Color
        /// must exist in one of them.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }
    }
}
