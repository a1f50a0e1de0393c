/*
 * Builds a horizontal title banner whose child views bind to the control's own bindable
 * properties, so callers set those properties and the row updates itself. Assigning the back or
 * reload delegate also sets the matching visibility flag through a change callback, which is how
 * those two controls appear. Tapping back invokes BackAction; tapping reload runs ReloadCommand
 * when it allows it and then ReloadAction. The bool properties default to false, so only the title
 * shows until they are set.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace CATI.Core.UI.Components
{
    public class BannerTitle : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            propertyName: nameof(Title),
            returnType: typeof(string),
            declaringType: typeof(BannerTitle));

        public static readonly BindableProperty TitleColorProperty = BindableProperty.Create(
            propertyName: nameof(TitleColor),
            returnType: typeof(Color),
            declaringType: typeof(BannerTitle));

        public static readonly BindableProperty BannerBackgroundColorProperty = BindableProperty.Create(
            propertyName: nameof(BannerBackgroundColor),
            returnType: typeof(Color),
            declaringType: typeof(BannerTitle));

        public static readonly BindableProperty BackActionProperty = BindableProperty.Create(
            propertyName: nameof(BackAction),
            returnType: typeof(Action),
            declaringType: typeof(BannerTitle),
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (bindable is BannerTitle instance)
                {
                    // Any non-null delegate makes the back label visible, and clearing it hides
                    // the label again; because this runs on every change, a ShowBack value set by
                    // hand is overwritten the next time BackAction changes.
                    instance.ShowBack = newValue != null;
                }
            });

        public static readonly BindableProperty ReloadActionProperty = BindableProperty.Create(
            propertyName: nameof(ReloadAction),
            returnType: typeof(Action),
            declaringType: typeof(BannerTitle),
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (bindable is BannerTitle instance)
                {
                    // Same rule as BackAction: ReloadVisible follows whether a delegate is
                    // present. Setting only ReloadCommand does not reach this callback, so a
                    // command-only caller must also set ReloadVisible to true for the reload
                    // control to appear.
                    instance.ReloadVisible = newValue != null;
                }
            });

        /// <summary>
        /// Drives the back label's IsVisible; usually set by BackAction's change callback rather
        /// than directly.
        /// </summary>
        public static readonly BindableProperty ShowBackProperty = BindableProperty.Create(
            propertyName: nameof(ShowBack),
            returnType: typeof(bool),
            declaringType: typeof(BannerTitle));

        /// <summary>
        /// Drives the reload label's IsVisible; usually set by ReloadAction's change callback
        /// rather than directly.
        /// </summary>
        public static readonly BindableProperty ReloadVisibleProperty = BindableProperty.Create(
            propertyName: nameof(ReloadVisible),
            returnType: typeof(bool),
            declaringType: typeof(BannerTitle));

        /// <summary>
        /// Command run by the reload control, for callers that bind a command instead of setting
        /// ReloadAction.
        /// </summary>
        public static readonly BindableProperty ReloadCommandProperty = BindableProperty.Create(
            propertyName: nameof(ReloadCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(BannerTitle));

        /// <summary>
        /// True while the content behind the banner is being reloaded.
        /// </summary>
        public static readonly BindableProperty LoadingProperty = BindableProperty.Create(
            propertyName: nameof(Loading),
            returnType: typeof(bool),
            declaringType: typeof(BannerTitle));

        /// <summary>
        /// Whether the banner shows its exclamation (attention) mark.
        /// </summary>
        public static readonly BindableProperty ExclaimVisibleProperty = BindableProperty.Create(
            propertyName: nameof(ExclaimVisible),
            returnType: typeof(bool),
            declaringType: typeof(BannerTitle));

        /// <summary>
        /// Builds the banner in a row: the back button, the title, the exclamation mark, a busy
        /// indicator while loading, and the reload button, each shown as its property says.
        /// </summary>
        public BannerTitle()
        {
            var back = new Label { FontFamily = CATI.Core.Resources.Fonts.TelriVexUICommonFontPath.GetFontPath(), FontSize = 24, VerticalOptions = LayoutOptions.Center, Text = GarmeRia.UI.Common.Resources.Fonts.Font.BackIcon };
            // Each binding in this constructor names this control as its source, so it reads the
            // banner's own properties whatever BindingContext the page gives the banner.
            back.SetBinding(IsVisibleProperty, new Binding(nameof(ShowBack), source: this));
            // The null-conditional call makes a tap do nothing when BackAction is null, a case in
            // which the label is normally already hidden through ShowBack.
            back.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => BackAction?.Invoke()) });

            // FillAndExpand lets the title take the leftover width, which pushes the exclamation
            // mark, busy indicator and reload control to the right edge.
            var title = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            title.SetBinding(Label.TextColorProperty, new Binding(nameof(TitleColor), source: this));

            var exclaim = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center, Text = "!" };
            exclaim.SetBinding(IsVisibleProperty, new Binding(nameof(ExclaimVisible), source: this));

            var busy = new ActivityIndicator { VerticalOptions = LayoutOptions.Center };
            busy.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(Loading), source: this));
            // Visibility follows Loading as well as IsRunning, so the stopped indicator takes no
            // space in the row.
            busy.SetBinding(IsVisibleProperty, new Binding(nameof(Loading), source: this));

            var reload = new Label { FontSize = 24, VerticalOptions = LayoutOptions.Center, Text = "\u21BB" };
            reload.SetBinding(IsVisibleProperty, new Binding(nameof(ReloadVisible), source: this));
            // The reload glyph takes the title's colour, so changing TitleColor recolours both.
            reload.SetBinding(Label.TextColorProperty, new Binding(nameof(TitleColor), source: this));
            reload.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // The command runs only when CanExecute returns true; a null command or a
                    // false answer skips it without stopping the action below.
                    if (ReloadCommand?.CanExecute(null) == true)
                    {
                        ReloadCommand.Execute(null);
                    }

                    // ReloadAction runs after the command on every tap, whether or not the command
                    // ran, so a caller that sets both gets both.
                    ReloadAction?.Invoke();
                })
            });

            // The Children order fixes the left-to-right layout: back, title, exclamation, busy,
            // reload. Padding is 10 horizontally and 5 vertically.
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(10, 5), Children = { back, title, exclaim, busy, reload } };
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public Color TitleColor
        {
            get => (Color)GetValue(TitleColorProperty);
            set => SetValue(TitleColorProperty, value);
        }

        public Color BannerBackgroundColor
        {
            get => (Color)GetValue(BannerBackgroundColorProperty);
            set => SetValue(BannerBackgroundColorProperty, value);
        }

        public Action BackAction
        {
            get => (Action)GetValue(BackActionProperty);
            set => SetValue(BackActionProperty, value);
        }

        public Action ReloadAction
        {
            get => (Action)GetValue(ReloadActionProperty);
            set => SetValue(ReloadActionProperty, value);
        }

        public bool ShowBack
        {
            get => (bool)GetValue(ShowBackProperty);
            set => SetValue(ShowBackProperty, value);
        }

        public bool ReloadVisible
        {
            get => (bool)GetValue(ReloadVisibleProperty);
            set => SetValue(ReloadVisibleProperty, value);
        }

        /// <summary>Command run by the reload control.</summary>
        public ICommand ReloadCommand
        {
            get => (ICommand)GetValue(ReloadCommandProperty);
            set => SetValue(ReloadCommandProperty, value);
        }

        /// <summary>True while reloading.</summary>
        public bool Loading
        {
            get => (bool)GetValue(LoadingProperty);
            set => SetValue(LoadingProperty, value);
        }

        /// <summary>Whether the exclamation mark shows.</summary>
        public bool ExclaimVisible
        {
            get => (bool)GetValue(ExclaimVisibleProperty);
            set => SetValue(ExclaimVisibleProperty, value);
        }
    }
}
