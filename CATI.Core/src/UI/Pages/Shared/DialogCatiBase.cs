using System.Windows.Input;
using GarmeRia.UI.Common.Dialogs;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Shared
{
    /// <summary>
    /// The app's dialog frame: a title row (TitleText in TitleColor, with a close X that runs
    /// CloseCommand) above GarmeRia's Body and Nav parts. Styles from the app resources set its
    /// colours.
    /// </summary>
    public class DialogCatiBase : DialogBox
    {
        /// <summary>Backs TitleText.</summary>
        public static readonly BindableProperty TitleTextProperty = BindableProperty.Create(
            nameof(TitleText), typeof(string), typeof(DialogCatiBase), null,
            propertyChanged: (b, o, n) => ((DialogCatiBase)b)._title.Text = (string)n);

        /// <summary>Backs TitleColor.</summary>
        public static readonly BindableProperty TitleColorProperty = BindableProperty.Create(
            nameof(TitleColor), typeof(Color), typeof(DialogCatiBase), Color.Black,
            propertyChanged: (b, o, n) => ((DialogCatiBase)b).ColorTitle((Color)n));

        /// <summary>Backs CloseCommand.</summary>
        public static readonly BindableProperty CloseCommandProperty = BindableProperty.Create(
            nameof(CloseCommand), typeof(ICommand), typeof(DialogCatiBase), null,
            propertyChanged: (b, o, n) => ((DialogCatiBase)b)._closeButton.Command = (ICommand)n);

        /// <summary>Backs CloseButtonIsVisible.</summary>
        public static readonly BindableProperty CloseButtonIsVisibleProperty = BindableProperty.Create(
            nameof(CloseButtonIsVisible), typeof(bool), typeof(DialogCatiBase), true,
            propertyChanged: (b, o, n) => ((DialogCatiBase)b)._closeButton.IsVisible = (bool)n);

        /// <summary>Backs NavHeight.</summary>
        public static readonly BindableProperty NavHeightProperty = BindableProperty.Create(
            nameof(NavHeight), typeof(double), typeof(DialogCatiBase), -1d,
            propertyChanged: (b, o, n) => ((DialogCatiBase)b).SizeNav());

        private readonly Label _title;
        private readonly Button _closeButton;

        /// <summary>
        /// Builds the title row.
        /// </summary>
        public DialogCatiBase()
        {
            _title = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.Black,
                Margin = new Thickness(10, 5)
            };
            _closeButton = new Button
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                TextColor = Color.Black,
                Text = "X"
            };
            var titleRow = new Grid { ColumnSpacing = 0 };
            titleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            titleRow.Children.Add(_title, 0, 0);
            titleRow.Children.Add(_closeButton, 1, 0);
            Title = titleRow;

            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Nav))
                    SizeNav();
            };
        }

        /// <summary>The title shown at the top.</summary>
        public string TitleText
        {
            get => (string)GetValue(TitleTextProperty);
            set => SetValue(TitleTextProperty, value);
        }

        /// <summary>The colour of the title and of the close X.</summary>
        public Color TitleColor
        {
            get => (Color)GetValue(TitleColorProperty);
            set => SetValue(TitleColorProperty, value);
        }

        /// <summary>Runs when the close X is tapped.</summary>
        public ICommand CloseCommand
        {
            get => (ICommand)GetValue(CloseCommandProperty);
            set => SetValue(CloseCommandProperty, value);
        }

        /// <summary>Whether the close X shows.</summary>
        public bool CloseButtonIsVisible
        {
            get => (bool)GetValue(CloseButtonIsVisibleProperty);
            set => SetValue(CloseButtonIsVisibleProperty, value);
        }

        /// <summary>The height given to Nav; a negative value leaves Nav its own height.</summary>
        public double NavHeight
        {
            get => (double)GetValue(NavHeightProperty);
            set => SetValue(NavHeightProperty, value);
        }

        private void ColorTitle(Color color)
        {
            _title.TextColor = color;
            _closeButton.TextColor = color;
        }

        private void SizeNav()
        {
            if (Nav != null && NavHeight >= 0)
                Nav.HeightRequest = NavHeight;
        }
    }
}
