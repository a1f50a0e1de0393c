using System.Windows.Input;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using Xamarin.Forms;

namespace CATI.Core.UI.Components
{
    /// <summary>
    /// The bottom banner of the home screens: the signed-in email with a "Not you?" link
    /// (NotYouCommand), and the app release; tapping the release runs AppVersionCommand when an
    /// update is on offer, NoVersionCommand (the app info) otherwise.
    /// </summary>
    public class BannerUserInfo : AtLeastHeightView
    {
        /// <summary>Backs Email.</summary>
        public static readonly BindableProperty EmailProperty = BindableProperty.Create(
            nameof(Email), typeof(string), typeof(BannerUserInfo), null,
            propertyChanged: (b, o, n) => ((BannerUserInfo)b)._email.Text = (string)n);

        /// <summary>Backs ReleaseName.</summary>
        public static readonly BindableProperty ReleaseNameProperty = BindableProperty.Create(
            nameof(ReleaseName), typeof(string), typeof(BannerUserInfo), null,
            propertyChanged: (b, o, n) => ((BannerUserInfo)b).ShowRelease());

        /// <summary>Backs ReleaseNumber.</summary>
        public static readonly BindableProperty ReleaseNumberProperty = BindableProperty.Create(
            nameof(ReleaseNumber), typeof(string), typeof(BannerUserInfo), null,
            propertyChanged: (b, o, n) => ((BannerUserInfo)b).ShowRelease());

        /// <summary>Backs AppVersionCommand.</summary>
        public static readonly BindableProperty AppVersionCommandProperty = BindableProperty.Create(
            nameof(AppVersionCommand), typeof(ICommand), typeof(BannerUserInfo), null,
            propertyChanged: (b, o, n) => ((BannerUserInfo)b).ShowRelease());

        /// <summary>Backs NoVersionCommand.</summary>
        public static readonly BindableProperty NoVersionCommandProperty = BindableProperty.Create(
            nameof(NoVersionCommand), typeof(ICommand), typeof(BannerUserInfo), null);

        /// <summary>Backs NotYouCommand.</summary>
        public static readonly BindableProperty NotYouCommandProperty = BindableProperty.Create(
            nameof(NotYouCommand), typeof(ICommand), typeof(BannerUserInfo), null);

        private readonly Label _email;
        private readonly Label _release;

        /// <summary>
        /// Lays out the email row and the release row.
        /// </summary>
        public BannerUserInfo()
        {
            _email = new Label { FontSize = 12, TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center };
            var notYou = new Label
            {
                FontSize = 12,
                TextColor = Color.Blue,
                TextDecorations = TextDecorations.Underline,
                Text = Translate.GetTranslation("common.not_you", "Not you?")
            };
            notYou.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Run(NotYouCommand)) });
            _release = new Label { FontSize = 12, TextColor = Color.Black, HorizontalOptions = LayoutOptions.End };
            _release.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(ReleaseTapped) });

            Body = new StackLayout
            {
                Padding = new Thickness(10, 5),
                Spacing = 2,
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { _email, notYou } },
                    _release
                }
            };
        }

        /// <summary>The signed-in user's email.</summary>
        public string Email
        {
            get => (string)GetValue(EmailProperty);
            set => SetValue(EmailProperty, value);
        }

        /// <summary>The release name, e.g. "Fox - A".</summary>
        public string ReleaseName
        {
            get => (string)GetValue(ReleaseNameProperty);
            set => SetValue(ReleaseNameProperty, value);
        }

        /// <summary>The release number.</summary>
        public string ReleaseNumber
        {
            get => (string)GetValue(ReleaseNumberProperty);
            set => SetValue(ReleaseNumberProperty, value);
        }

        /// <summary>Runs on a tap on the release when an update is on offer (else null).</summary>
        public ICommand AppVersionCommand
        {
            get => (ICommand)GetValue(AppVersionCommandProperty);
            set => SetValue(AppVersionCommandProperty, value);
        }

        /// <summary>Runs on a tap on the release when no update is on offer.</summary>
        public ICommand NoVersionCommand
        {
            get => (ICommand)GetValue(NoVersionCommandProperty);
            set => SetValue(NoVersionCommandProperty, value);
        }

        /// <summary>Runs on a tap on "Not you?".</summary>
        public ICommand NotYouCommand
        {
            get => (ICommand)GetValue(NotYouCommandProperty);
            set => SetValue(NotYouCommandProperty, value);
        }

        private void ShowRelease()
        {
            _release.Text = $"{ReleaseName} {ReleaseNumber}".Trim();
            _release.TextDecorations = AppVersionCommand != null ? TextDecorations.Underline : TextDecorations.None;
        }

        private void ReleaseTapped()
        {
            Run(AppVersionCommand ?? NoVersionCommand);
        }

        private static void Run(ICommand command)
        {
            if (command?.CanExecute(null) == true)
                command.Execute(null);
        }
    }
}
