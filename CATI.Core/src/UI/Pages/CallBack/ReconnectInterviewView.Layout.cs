/*
 * Builds the re-contact screen in code as a three-row grid: a translated banner, a bar with the
 * poll title, and a scrolling body with case ID, last visit, appointment time, address, notes, a
 * prompt and a resume button. Their values come from bindings on the inherited context.
 */
using CATI.Core.Models;
using CATI.Core.Resources.Fonts;
using CATI.Core.UI.Components;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.Common.ExtensionsXaml;
using GarmeRia.UI.Common.Resources.Fonts;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.CallBack
{
    public partial class ReconnectInterviewView : Grid
    {
        /// <summary>
        /// Uses a 12-hour clock, and "tt" adds the AM/PM marker.
        /// </summary>
        private const string DateTimeFormat = "{0:yyyy/MM/dd hh:mm tt}";

        private void InitializeComponent()
        {
            SetBinding(FlowDirectionProperty, new Binding("FlowDirection"));
            Style = FindResource<Style>("MainGrid");

            var isFalse = new IsFalse();
            var isNotNull = new IsNotNull();
            Resources.Add("IsEqual", new Equal());
            Resources.Add("NotEqual", new NotEqual());
            Resources.Add("IsFalse", isFalse);
            Resources.Add("IsNotNull", isNotNull);
            Resources.Add("NullOrEmpty", new IsNullOrEmpty());
            Resources.Add("NotNullOrEmpty", new IsNotNullOrEmpty());

            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var banner = new BannerTitle
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                ReloadVisible = false,
                Title = Translate("survey.recontact", "Re-Contact")
            };
            Grid.SetRow(banner, 0);
            Grid.SetColumn(banner, 0);
            Children.Add(banner);

            var pollTitleLabel = new Label
            {
                Margin = new Thickness(10, 5),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = ProvideString(new SourceSansProBoldFontPath()),
                TextColor = FindResource<Color>("PrimaryWhite")
            };
            pollTitleLabel.SetBinding(Label.TextProperty, new Binding("Poll.Title"));

            var pollTitleHolder = new AtLeastHeightView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start
            };
            pollTitleHolder.SetValue(AtLeastHeightView.AtLeastProperty, 40d);
            pollTitleHolder.SetValue(AtLeastHeightView.BodyProperty, pollTitleLabel);

            var pollTitleBar = new ContentView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = FindResource<Color>("PrimaryQuaviVioBlue"),
                Content = pollTitleHolder
            };
            Grid.SetRow(pollTitleBar, 1);
            Grid.SetColumn(pollTitleBar, 0);
            Children.Add(pollTitleBar);

            var scroll = new ScrollView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(scroll, 2);
            Grid.SetColumn(scroll, 0);

            var content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(20),
                Spacing = 20
            };

            // Case summary
            var summaryGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start
            };
            summaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            summaryGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
            summaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            summaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            summaryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            summaryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var idLabel = new Label();
            Grid.SetRow(idLabel, 0);
            Grid.SetColumn(idLabel, 0);
            Grid.SetColumnSpan(idLabel, 2);
            idLabel.SetBinding(IsVisibleProperty, new Binding("ShowNumer", converter: isFalse));
            idLabel.HorizontalOptions = LayoutOptions.Fill;
            idLabel.VerticalOptions = LayoutOptions.Start;
            idLabel.HorizontalTextAlignment = TextAlignment.Start;
            idLabel.VerticalTextAlignment = TextAlignment.Start;
            idLabel.LineBreakMode = LineBreakMode.TailTruncation;
            idLabel.FontSize = 16;
            idLabel.FontFamily = ProvideString(new SourceSansProFontPath());
            idLabel.TextColor = FindResource<Color>("PrimaryBlack");

            var idText = new FormattedString();
            idText.Spans.Add(new Span
            {
                FontFamily = ProvideString(new SourceSansProBoldFontPath()),
                FontSize = 16,
                Text = Translate("caselog.id", "ID:")
            });
            idText.Spans.Add(new Span
            {
                FontFamily = ProvideString(new SourceSansProBoldFontPath()),
                FontSize = 16,
                Text = " "
            });
            var idValueSpan = new Span
            {
                FontFamily = ProvideString(new SourceSansProFontPath()),
                FontSize = 16
            };
            idValueSpan.SetBinding(Span.TextProperty, new Binding("Record.UserPollStateId"));
            idText.Spans.Add(idValueSpan);
            idLabel.FormattedText = idText;
            summaryGrid.Children.Add(idLabel);

            var lastVisitedLabel = new Label();
            Grid.SetRow(lastVisitedLabel, 2);
            Grid.SetColumn(lastVisitedLabel, 0);
            Grid.SetColumnSpan(lastVisitedLabel, 2);
            lastVisitedLabel.HorizontalOptions = LayoutOptions.Fill;
            lastVisitedLabel.VerticalOptions = LayoutOptions.Start;
            lastVisitedLabel.HorizontalTextAlignment = TextAlignment.Start;
            lastVisitedLabel.VerticalTextAlignment = TextAlignment.Start;
            lastVisitedLabel.Margin = new Thickness(0, 0, 6, 0);
            lastVisitedLabel.FontSize = 16;
            lastVisitedLabel.LineBreakMode = LineBreakMode.WordWrap;
            lastVisitedLabel.TextColor = FindResource<Color>("PrimaryBlack");

            var lastVisitedText = new FormattedString();
            lastVisitedText.Spans.Add(new Span
            {
                FontFamily = ProvideString(new SourceSansProFontPath()),
                Text = Translate("callback.last_visited", "Last Visited:")
            });
            lastVisitedText.Spans.Add(new Span
            {
                FontFamily = ProvideString(new SourceSansProFontPath()),
                Text = "  "
            });
            var lastVisitedValueSpan = new Span
            {
                FontFamily = ProvideString(new SourceSansProBoldFontPath())
            };
            lastVisitedValueSpan.SetBinding(Span.TextProperty, new Binding("LastContactDateTimeLocal", stringFormat: DateTimeFormat));
            lastVisitedText.Spans.Add(lastVisitedValueSpan);
            lastVisitedLabel.FormattedText = lastVisitedText;
            summaryGrid.Children.Add(lastVisitedLabel);

            var appointmentLabel = new Label();
            Grid.SetRow(appointmentLabel, 3);
            Grid.SetColumn(appointmentLabel, 0);
            Grid.SetColumnSpan(appointmentLabel, 2);
            appointmentLabel.SetBinding(IsVisibleProperty, new Binding("RecontactDateTimeLocal", converter: isNotNull));
            appointmentLabel.HorizontalOptions = LayoutOptions.Fill;
            appointmentLabel.VerticalOptions = LayoutOptions.Start;
            appointmentLabel.HorizontalTextAlignment = TextAlignment.Start;
            appointmentLabel.VerticalTextAlignment = TextAlignment.Start;
            appointmentLabel.Margin = new Thickness(0, 0, 6, 0);
            appointmentLabel.FontSize = 16;
            appointmentLabel.LineBreakMode = LineBreakMode.WordWrap;
            appointmentLabel.TextColor = FindResource<Color>("PrimaryBlack");

            var appointmentText = new FormattedString();
            appointmentText.Spans.Add(new Span
            {
                FontFamily = ProvideString(new SourceSansProFontPath()),
                Text = Translate("callback.scheduled_appointment", "Scheduled Appointment:")
            });
            appointmentText.Spans.Add(new Span
            {
                FontFamily = ProvideString(new SourceSansProFontPath()),
                Text = "  "
            });
            var appointmentValueSpan = new Span
            {
                FontFamily = ProvideString(new SourceSansProBoldFontPath())
            };
            appointmentValueSpan.SetBinding(Span.TextProperty, new Binding("RecontactDateTimeLocal", stringFormat: DateTimeFormat));
            appointmentText.Spans.Add(appointmentValueSpan);
            appointmentLabel.FormattedText = appointmentText;
            summaryGrid.Children.Add(appointmentLabel);

            content.Children.Add(summaryGrid);

            // Address and notes
            var notesGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start
            };
            notesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            notesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            notesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(6) });
            notesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            notesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            notesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var addressTitleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                FontSize = 16,
                FontFamily = ProvideString(new SourceSansProBoldFontPath()),
                TextColor = FindResource<Color>("PrimaryQuaviVioBlue"),
                Text = Translate("common.notes_address", "Address:")
            };
            Grid.SetRow(addressTitleLabel, 0);
            Grid.SetColumn(addressTitleLabel, 0);
            notesGrid.Children.Add(addressTitleLabel);

            var addressLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                FontSize = 16,
                FontFamily = ProvideString(new SourceSansProItalicFontPath()),
                TextColor = FindResource<Color>("PrimaryBlack")
            };
            Grid.SetRow(addressLabel, 1);
            Grid.SetColumn(addressLabel, 0);
            addressLabel.SetBinding(Label.TextProperty, new Binding("ReContactRecord.Address"));
            notesGrid.Children.Add(addressLabel);

            var notesTitleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                FontSize = 16,
                FontFamily = ProvideString(new SourceSansProBoldFontPath()),
                TextColor = FindResource<Color>("PrimaryQuaviVioBlue"),
                Text = Translate("common.notes_title", "Notes:")
            };
            Grid.SetRow(notesTitleLabel, 4);
            Grid.SetColumn(notesTitleLabel, 0);
            notesGrid.Children.Add(notesTitleLabel);

            var notesLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(notesLayout, 5);
            Grid.SetColumn(notesLayout, 0);
            notesLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("AllNotes"));
            BindableLayout.SetItemTemplate(notesLayout, CreateNoteItemTemplate());
            notesGrid.Children.Add(notesLayout);

            content.Children.Add(notesGrid);

            // Interviewer prompt
            var promptGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = FindResource<Color>("SecondaryLightBlue")
            };
            promptGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            promptGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var promptLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5),
                FontSize = 16,
                TextColor = FindResource<Color>("PrimaryBlack")
            };
            Grid.SetRow(promptLabel, 0);
            Grid.SetColumn(promptLabel, 0);
            promptLabel.SetBinding(Label.TextProperty, new Binding("Prompt"));
            promptGrid.Children.Add(promptLabel);

            content.Children.Add(promptGrid);

            content.Children.Add(new ContentView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 20
            });

            var resumeButton = new Button
            {
                Style = FindResource<Style>("ButtonProceed"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Text = Translate("survey.resume_survey", "Resume Survey")
            };
            resumeButton.SetBinding(Button.CommandProperty, new Binding("ResumeCommand"));
            content.Children.Add(resumeButton);

            scroll.Content = content;
            Children.Add(scroll);
        }

        private T FindResource<T>(string key)
        {
            // Local resources take priority over application resources, and application resources
            // are skipped when Application.Current is null.
            if (Resources.TryGetValue(key, out object value)
                || (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value)))
            {
                return (T)value;
            }

            // A missing key returns default(T) without throwing, for example a null Style.
            return default(T);
        }

        private static string Translate(string key, string defaultText)
        {
            return ProvideString(new TranslateString { Key = key, DefaultText = defaultText });
        }

        private static string ProvideString(IMarkupExtension extension)
        {
            // Passes a null service provider, so each extension used here must produce its string
            // without one.
            return (string)extension.ProvideValue(null);
        }
    }
}
