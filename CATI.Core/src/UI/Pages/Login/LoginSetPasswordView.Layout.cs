/*
 * Builds the set-password view in code. A scroll view with an embedded background image holds one
 * vertical stack: a title bound to TitleText, a fixed message, sections for the confirmation code,
 * the new password and its repeat, the continue button and a resend link. Each entry, each error
 * text, ContinueCommand, ResendCommand and IsFormFilledOut bind by path to the binding context.
 * Static helpers build the repeated pieces and read texts through the translator, and colours and
 * styles from the application resources, so those resources must be loaded before
 * InitializeComponent runs.
 */
using GarmeRia.UI.Common.ExtensionsXaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CATI.Core.Resources.Fonts;
using CATI.Core.UI.Components;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;

namespace CATI.Core.UI.Pages.Login
{
    public partial class LoginSetPasswordView
    {
        private void InitializeComponent()
        {
            SetBinding(FlowDirectionProperty, new Binding("FlowDirection"));
            Style = GetResource<Style>("MainContentView");

            var scrollView = new ScrollViewWithBackground
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            var backgroundSource = ((IMarkupExtension<ImageSource>)new LoadImageResource
            {
                Source = "CATI.Core.Resources.Embeded.scroll_background.png"
            }).ProvideValue(null);
            scrollView.SetValue(ScrollViewWithBackground.SourceProperty, backgroundSource);

            var content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                Spacing = 20d,
                Padding = new Thickness(5d, 40d, 5d, 10d)
            };

            var titleLabel = CreateLabel(25d, null, "PrimaryDarkBlue");
            titleLabel.SetBinding(Label.TextProperty, new Binding("TitleText"));
            content.Children.Add(titleLabel);

            content.Children.Add(CreateLabel(18d,
                Translate("login.confirm_code_sent_msg", "A confirmation code has been sent to your email."),
                "PrimaryDarkBlue"));

            var codeSection = CreateSection();
            codeSection.Children.Add(CreateLabel(14d, Translate("login.confirm_code_enter", "Enter provided code:"), "PrimaryDarkBlue"));
            codeSection.Children.Add(CreateFramedEntry(Translate("dialog.code", "Code"),
                GetResource<Color>("PrimaryWhite"), "ConfirmationCodeEntry"));
            codeSection.Children.Add(CreateErrorView("ConfirmationErrorText"));
            content.Children.Add(codeSection);

            var passwordSection = CreateSection();
            passwordSection.Children.Add(CreateLabel(14d, Translate("login.password_title", "Enter Password:"), "PrimaryDarkBlue"));
            passwordSection.Children.Add(CreateLabel(14d,
                Translate("login.password_instructions", "(Password must be at least 8 characters long and contain 1 special character)"),
                "PrimaryQuaviVioBlue"));
            passwordSection.Children.Add(CreateFramedEntry(Translate("login.passwordnew_title", "Enter new password:"),
                Color.White, "NewPasswordFirst"));
            passwordSection.Children.Add(CreateErrorView("NewPasswordFirstErrorText"));
            content.Children.Add(passwordSection);

            var confirmSection = CreateSection();
            confirmSection.Children.Add(CreateLabel(14d, Translate("login.confirmpassword_title", "Confirm password:"), "PrimaryDarkBlue"));
            confirmSection.Children.Add(CreateFramedEntry(Translate("login.confirmpassword_placeholder", "Please enter your password again."),
                Color.White, "NewPasswordSecond"));
            confirmSection.Children.Add(CreateErrorView("NewPasswordSecondErrorText"));
            content.Children.Add(confirmSection);

            var continueSection = CreateSection();
            var continueButton = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 250d,
                Text = Translate("dialog.continue", "Continue")
            };
            continueButton.SetBinding(Button.CommandProperty, new Binding("ContinueCommand"));
            var notFilledTrigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding("IsFormFilledOut"),
                Value = "False"
            };
            notFilledTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = GetResource<Color>("SecondaryGray")
            });
            notFilledTrigger.Setters.Add(new Setter
            {
                Property = Button.TextColorProperty,
                Value = GetResource<Color>("PrimaryWhite")
            });
            continueButton.Triggers.Add(notFilledTrigger);
            continueSection.Children.Add(continueButton);
            continueSection.Children.Add(CreateErrorView("ContinueErrorText"));
            content.Children.Add(continueSection);

            var resendLabel = new LabelHtmlSimple
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start
            };
            resendLabel.SetValue(Grid.ColumnProperty, 0);
            resendLabel.SetValue(Grid.RowProperty, 2);
            // TranslateHtml keeps the link's tags, which TranslateString would strip.
            resendLabel.Html = new TranslateHtml { Key = "login.didnot_receive_code_html", DefaultText = "Didn't receive confirmation code? <a>Resend</a>." }.ProvideValue(null);
            resendLabel.SetBinding(LabelHtmlSimple.LinkCommandProperty, new Binding("ResendCommand"));
            content.Children.Add(resendLabel);

            scrollView.SetValue(ScrollViewWithBackground.BodyProperty, content);
            Content = scrollView;
        }

        private static StackLayout CreateSection()
        {
            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                Spacing = 4d
            };
        }

        private static Label CreateLabel(double fontSize, string text, string colorKey)
        {
            var label = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.End,
                FontSize = fontSize,
                FontFamily = (string)((IMarkupExtension)new SourceSansProBoldFontPath()).ProvideValue(null),
                TextColor = GetResource<Color>(colorKey)
            };
            // Text is only set when given, so the title label keeps Text free for the binding its
            // caller adds.
            if (text != null)
            {
                label.Text = text;
            }
            return label;
        }

        private static Frame CreateFramedEntry(string placeholder, Color backgroundColor, string bindingPath)
        {
            var entry = new EntryPassword
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Placeholder = placeholder,
                WidthRequest = 325d
            };
            entry.SetValue(EntryPassword.BackgroundColorProperty, backgroundColor);
            // The entry binds by path, for example ConfirmationCodeEntry, NewPasswordFirst or
            // NewPasswordSecond.
            entry.SetBinding(EntryPassword.TextProperty, new Binding(bindingPath));

            return new Frame
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0d),
                Padding = new Thickness(1d, 1d, 2d, 1d),
                BorderColor = GetResource<Color>("SecondaryGray"),
                Content = entry
            };
        }

        private static AtLeastHeightView CreateErrorView(string bindingPath)
        {
            var errorLabel = new Label
            {
                Style = GetResource<Style>("ErrorLoginText")
            };
            errorLabel.SetBinding(Label.TextProperty, new Binding(bindingPath));

            var errorView = new AtLeastHeightView
            {
                Style = GetResource<Style>("ErrorAtLeastHeightView")
            };
            errorView.SetValue(AtLeastHeightView.BodyProperty, errorLabel);
            return errorView;
        }

        private static string Translate(string key, string defaultText)
        {
            var translation = new TranslateString
            {
                Key = key,
                DefaultText = defaultText
            };
            // ProvideValue is called with no service provider, outside any XAML parse.
            return (string)((IMarkupExtension)translation).ProvideValue(null);
        }

        private static T GetResource<T>(string key)
        {
            // A key missing from the application resources throws, and a value of another type
            // fails the cast.
            return (T)Application.Current.Resources[key];
        }
    }
}
