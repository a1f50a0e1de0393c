/*
 * Builds the view tree in code. Converters go into Resources, and a scroll view holds a stack with
 * the prompt, the sample input, the dial button, info text and an error box. Each part is bound to
 * view-model properties and switched by data triggers.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.Common.ExtensionsXaml;
using GarmeRia.Package.Translator;
using CATI.Core.Resources.Fonts;

namespace CATI.Core.UI.View {
    public partial class InterviewHomeView : ContentView {
        void InitializeComponent() {
            var isEqual = new Equal();
            var nullOrEmpty = new IsNullOrEmpty();
            var notNullOrEmpty = new IsNotNullOrEmpty();

            SetBinding(FlowDirectionProperty, new Binding("FlowDirection"));
            Resources.Add("IsEqual", isEqual);
            Resources.Add("NullOrEmpty", nullOrEmpty);
            Resources.Add("NotNullOrEmpty", notNullOrEmpty);

            var scrollView = new ScrollView {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
            };
            var mainPanel = new StackLayout {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(20.0),
                Spacing = 10.0,
            };

            var promptTextLabel = new Label {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
            };
            promptTextLabel.SetBinding(Label.TextProperty, new Binding("PromptText"));
            promptTextLabel.Triggers.Add(new DataTrigger(typeof(Label)) {
                Binding = new Binding("TaskType"),
                Value = "CAPI",
                Setters = {
                    new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Label.FontFamilyProperty, Value = ProvideValue(new SourceSansProBoldFontPath()) },
                },
            });
            mainPanel.Children.Add(promptTextLabel);

            var sampleInputView = new AtLeastHeightView {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(20.0, 0.0, 20.0, 20.0),
            };
            sampleInputView.SetValue(AtLeastHeightView.AtLeastProperty, 70.0);

            var manualInputFrame = new Frame {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0.0),
                Padding = new Thickness(4.0, 1.0),
                HeightRequest = 38.0,
                BorderColor = StaticResource<Color>("SecondaryGray"),
                HasShadow = false,
            };
            manualInputFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("SampleType", converter: isEqual, converterParameter: "ManualInput"));
            var phoneNumberEntry = new EntryPhone {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
            };
            phoneNumberEntry.SetBinding(EntryPhone.CountryCodesProperty, new Binding("CountryCodeList"));
            phoneNumberEntry.SetBinding(EntryPhone.SelectedCountryCodeProperty, new Binding("SelectedCountryCode"));
            phoneNumberEntry.SetBinding(EntryPhone.TextProperty, new Binding("PhoneNumber"));
            phoneNumberEntry.Placeholder = (string)ProvideValue(new TranslateString {
                Key = "survey.start_phone_manual",
                DefaultText = "Phone Number",
            });
            manualInputFrame.Content = phoneNumberEntry;
            sampleInputView.Children.Add(manualInputFrame);

            var manualReferenceFrame = new Frame {
                BorderColor = StaticResource<Color>("PrimaryGray"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 35.0,
                CornerRadius = 1f,
                Padding = new Thickness(5.0, 0.0),
            };
            manualReferenceFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("SampleType", converter: isEqual, converterParameter: "UniqueCodeInput"));
            var manualReferenceEntry = new Editor {
                PlaceholderColor = StaticResource<Color>("PrimaryGray"),
                TextColor = StaticResource<Color>("PrimaryBlack"),
                Keyboard = Keyboard.Numeric,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
            };
            manualReferenceEntry.SetBinding(Editor.TextProperty, new Binding("UniqueCode"));
            manualReferenceEntry.Placeholder = (string)ProvideValue(new TranslateString {
                Key = "survey.sample_code",
                DefaultText = "Code",
            });
            manualReferenceFrame.Content = manualReferenceEntry;
            sampleInputView.Children.Add(manualReferenceFrame);

            var quavivioView = new StackLayout {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0.0, 30.0),
            };
            quavivioView.SetBinding(VisualElement.IsVisibleProperty, new Binding("SampleType", converter: isEqual, converterParameter: "QuavivioSample"));

            var loadingIndicator = new ActivityIndicator {
                Color = StaticResource<Color>("PrimaryQuaviVioBlue"),
            };
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("PhoneNumber", converter: nullOrEmpty));
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("PhoneNumber", converter: nullOrEmpty));
            quavivioView.Children.Add(loadingIndicator);

            var phoneNumberLabel = new Label {
                FontFamily = (string)ProvideValue(new SourceSansProBoldFontPath()),
                TextColor = StaticResource<Color>("PrimaryBlack"),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 16.0,
            };
            phoneNumberLabel.SetBinding(Label.TextProperty, new Binding("MaskedPhoneNumber"));
            phoneNumberLabel.Triggers.Add(new DataTrigger(typeof(Label)) {
                Binding = new Binding("TaskType"),
                Value = "CAPI",
                Setters = {
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = false },
                },
            });
            phoneNumberLabel.Triggers.Add(new DataTrigger(typeof(Label)) {
                Binding = new Binding("DialerSampleType"),
                Value = "18",
                Setters = {
                    new Setter {
                        Property = Label.TextProperty,
                        Value = ProvideValue(new TranslateString {
                            Key = "survey.sample_prompt_capi",
                            DefaultText = "Ready to start a new interview?",
                        }),
                    },
                },
            });
            phoneNumberLabel.Triggers.Add(new DataTrigger(typeof(Label)) {
                Binding = new Binding("DialerType"),
                Value = "OtherDialer",
                Setters = {
                    new Setter { Property = Label.TextProperty, Value = new Binding("InternationalPhoneNumber") },
                },
            });
            phoneNumberLabel.Triggers.Add(new DataTrigger(typeof(Label)) {
                Binding = new Binding("DialerType"),
                Value = "ExternalDialer",
                Setters = {
                    new Setter { Property = Label.TextProperty, Value = new Binding("InternationalPhoneNumber") },
                },
            });
            quavivioView.Children.Add(phoneNumberLabel);

            var quavivioSampleAvailableLabel = new Label {
                IsVisible = false,
                FontSize = 24.0,
                WidthRequest = 24.0,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = (string)ProvideValue(new CATIFontPath()),
                Text = global::CATI.Core.Resources.Fonts.CATI.Font.CopyPaste,
                TextColor = StaticResource<Color>("PrimaryBlack"),
            };
            quavivioSampleAvailableLabel.Triggers.Add(new DataTrigger(typeof(Label)) {
                Binding = new Binding("DialerType"),
                Value = "OtherDialer",
                Setters = {
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = true },
                },
            });
            quavivioSampleAvailableLabel.Triggers.Add(new DataTrigger(typeof(Label)) {
                Binding = new Binding("PhoneNumber", converter: nullOrEmpty),
                Value = "True",
                Setters = {
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = false },
                },
            });
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("CopyPhoneNumberCommand"));
            quavivioSampleAvailableLabel.GestureRecognizers.Add(tapGestureRecognizer);
            quavivioView.Children.Add(quavivioSampleAvailableLabel);

            sampleInputView.Children.Add(quavivioView);
            mainPanel.Children.Add(sampleInputView);

            var phoneDialerQuaviVioSampleView = new Label {
                Padding = new Thickness(0.0, 0.0, 0.0, 20.0),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = (string)ProvideValue(new SourceSansProFontPath()),
                FontSize = 16.0,
            };
            phoneDialerQuaviVioSampleView.SetBinding(VisualElement.IsVisibleProperty, new Binding("DialerSampleType", converter: isEqual, converterParameter: "PhoneDialerQuavivioSample"));
            phoneDialerQuaviVioSampleView.Text = (string)ProvideValue(new TranslateString {
                Key = "survey.quavivio_sample_queued",
                DefaultText = "We have a number queued up, ready to call.",
            });
            mainPanel.Children.Add(phoneDialerQuaviVioSampleView);

            var dialPhoneNumberButton = new Button {
                BackgroundColor = StaticResource<Color>("PrimaryQuaviVioBlue"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = 8,
                Margin = new Thickness(15.0, 0.0),
                TextColor = StaticResource<Color>("PrimaryWhite"),
            };
            dialPhoneNumberButton.SetBinding(Button.TextProperty, new Binding("StartButtonText"));
            dialPhoneNumberButton.SetBinding(Button.CommandProperty, new Binding("StartCommand"));
            dialPhoneNumberButton.Triggers.Add(new DataTrigger(typeof(Button)) {
                Binding = new Binding("DialerSampleType"),
                Value = "18",
                Setters = {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = StaticResource<object>("SecondaryYellow") },
                    new Setter { Property = Button.TextColorProperty, Value = StaticResource<object>("PrimaryWhite") },
                },
            });
            dialPhoneNumberButton.Triggers.Add(new DataTrigger(typeof(Button)) {
                Binding = new Binding("CanStart"),
                Value = "False",
                Setters = {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = StaticResource<object>("ButtonDisabledColor") },
                    new Setter { Property = VisualElement.IsEnabledProperty, Value = false },
                },
            });
            dialPhoneNumberButton.Triggers.Add(new DataTrigger(typeof(Button)) {
                Binding = new Binding("TaskType"),
                Value = "CAPI",
                Setters = {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = StaticResource<object>("SecondaryYellow") },
                },
            });
            mainPanel.Children.Add(dialPhoneNumberButton);

            var startInfoHtmlLabel = new LabelHtmlSimple {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = StaticResource<Color>("PrimaryQuaviVioBlue"),
            };
            startInfoHtmlLabel.SetBinding(LabelHtmlSimple.HtmlProperty, new Binding("StartInfoText"));
            startInfoHtmlLabel.Triggers.Add(new DataTrigger(typeof(LabelHtmlSimple)) {
                Binding = new Binding("SampleType"),
                Value = "UniqueCodeInput",
                Setters = {
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Start },
                },
            });
            mainPanel.Children.Add(startInfoHtmlLabel);

            var errorMessageView = new AtLeastHeightView {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
            };
            errorMessageView.SetValue(AtLeastHeightView.AtLeastProperty, 75.0);
            var errorMessageFrame = new Frame {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0.0),
                Padding = new Thickness(6.0),
                CornerRadius = 4f,
                BackgroundColor = Color.LightPink,
            };
            errorMessageFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("ErrorText", converter: notNullOrEmpty));
            var errorMessageLabel = new Label {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                FontSize = 14.0,
                FontFamily = (string)ProvideValue(new SourceSansProBoldItalicFontPath()),
                TextColor = StaticResource<Color>("PrimaryRed"),
            };
            errorMessageLabel.SetBinding(Label.TextProperty, new Binding("ErrorText"));
            errorMessageFrame.Content = errorMessageLabel;
            errorMessageView.Children.Add(errorMessageFrame);
            mainPanel.Children.Add(errorMessageView);

            var htmlProviderLabel = new LabelHtmlSimple {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = StaticResource<Color>("PrimaryQuaviVioBlue"),
            };
            htmlProviderLabel.Html = (string)ProvideValue(new TranslateString {
                Key = "survey.stay_online_prompt_html",
                DefaultText = "<p style='font-color:blue;'>Please make sure to <b> stay online while doing interviews</b> as much as possible as this will ensure that checks on quotas, etc. are happening in real-time so that you do not waste time on interviews that may get rejected.</p>",
            });
            mainPanel.Children.Add(htmlProviderLabel);

            scrollView.Content = mainPanel;
            Content = scrollView;
        }

        /// <summary>
        /// Passes a null service provider, so only extensions that work without one can be used
        /// here.
        /// </summary>
        static object ProvideValue(IMarkupExtension extension) {
            return extension.ProvideValue(null);
        }

        /// <summary>
        /// Looks up the key in this view's Resources first, then in the application's. Returns
        /// default(T) when neither has it; a stored value of another type fails the cast.
        /// </summary>
        T StaticResource<T>(string key) {
            object value;
            if (Resources.TryGetValue(key, out value)) {
                return (T)value;
            }
            var application = Application.Current;
            if (application != null && application.Resources != null && application.Resources.TryGetValue(key, out value)) {
                return (T)value;
            }
            return default(T);
        }
    }
}
