/*
 * Builds a picker dialog on top of DialogBox: a bold title label, a body grid with a search entry
 * above a searchable list, and a nav grid with clear and cancel buttons. The constructor creates
 * and wires all of these and hands them to the Title, Body and Nav slots. Each bindable property's
 * changed callback copies its new value onto one of these child controls, so the picker keeps no
 * state beyond its children and the bound values. Typing in the entry filters the list and toggles
 * the clear button, tapping an item passes it to ItemTappedAction, and the cancel button runs
 * CancelCommand.
 */
using GarmeRia.Core;
using GarmeRia.UI.Common.Components;
using System;
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;

namespace GarmeRia.UI.Common.Dialogs
{
    /// <summary>
    /// Callers supply items through SetSearchSet and a filter through IncludeInSearchFunc; without
    /// that filter the list is shown but cannot be searched, because the entry stays hidden.
    /// </summary>
    public class DialogPicker : DialogBox
    {
        /// <summary>
        /// The constructor creates the child controls once, and they last as long as the dialog;
        /// the static changed callbacks reach them by casting the bindable to DialogPicker.
        /// </summary>
        private readonly Label _title;
        private readonly Grid _searchBody;
        private readonly SearchEntry _searchEntry;
        private readonly ListViewSearchable _searchListView;
        private readonly Grid _navButtons;
        private readonly Button _clearButton;
        private readonly Button _cancelbutton;

        public DialogPicker()
        {
            // TextColor and Margin repeat the defaults of TitleTextColorProperty and
            // TitleTextMarginProperty here, because a bindable property's changed callback does
            // not run for its default value, so the label would otherwise never receive them.
            _title = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = DefaultTitleTextColor,
                Margin = DefaultTitleTextMarginValue
            };

            _searchBody = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(5),
                RowSpacing = 5
            };

            // Starts hidden; IncludeSearchFuncChanged shows it only when a non-null filter is set,
            // so a picker without a filter offers no search input.
            _searchEntry = new SearchEntry
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                IsVisible = false
            };

            // The fixed 200 height request keeps the list from growing with its item count; uneven
            // rows let each item template size its own row.
            _searchListView = new ListViewSearchable
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HasUnevenRows = true,
                HeightRequest = 200,
            };

            _navButtons = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 0, 5, 0),
                ColumnSpacing = 5
            };

            _clearButton = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 5, 0, 5)
            };

            _cancelbutton = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 5, 0, 5)
            };

            Title = _title;

            // Sends every text change to SearchTextChanged, which both filters the list and shows
            // or hides the clear button.
            _searchEntry.TextChangedAction = (obj, args) =>
                SearchTextChanged(obj, args);

            _searchListView.ItemTapped += SearchListViewItemTapped;

            // Two auto-height rows, each sized to its content: row 0 holds the search entry and
            // row 1 holds the list.
            _searchBody.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            _searchBody.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            _searchBody.Children.Add(_searchEntry, 0, 0);
            _searchBody.Children.Add(_searchListView, 0, 1);

            Body = _searchBody;

            // AlignButtons indexes ColumnDefinitions[0] and [1] directly in every case, so both
            // columns must exist before it is first called below.
            _navButtons.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            _navButtons.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });

            // The clear button starts hidden, and SearchTextChanged shows it only while the entry
            // holds text.
            _clearButton.Command = new Command(() => ClearSearchAction());
            _clearButton.IsVisible = false;
            // CancelCommand is read through its getter at tap time, so rebinding it later takes
            // effect on the next tap; with no command bound the tap does nothing, and a bound
            // command receives null as its parameter.
            _cancelbutton.Command = new Command(() => CancelCommand?.Execute(null));

            _navButtons.Children.Add(_clearButton, 0, 0);
            _navButtons.Children.Add(_cancelbutton, 1, 0);

            // Applies the default End layout directly, because ButtonAlignmentChanged does not
            // fire for the property's default string.
            AlignButtons(DefaultButtonAlignmenttValue);

            Nav = _navButtons;
        }

        private void SearchListViewItemTapped(object sender, ItemTappedEventArgs e)
        {
            // ItemTappedAction is backed by ItemTappedActionProperty, so a binding to that
            // property reaches this call; when it is null, a tap is ignored.
            ItemTappedAction?.Invoke(e.Item);
        }

        private void SearchTextChanged(object obj, TextChangedEventArgs args)
        {
            // NewTextValue may be null or empty; both hide the clear button, and the same value is
            // passed to FilterBy unchanged.
            var searchString = args.NewTextValue;
            _clearButton.IsVisible = !string.IsNullOrEmpty(searchString);
            _searchListView.FilterBy(searchString);
            // Logs each new search text, including the empty text left after clearing.
            Log.Info($"SearchTextChanged '{searchString}'");
        }

        private void ClearSearchAction()
        {
            // The clear button is hidden and the list refiltered only if this change reaches
            // SearchTextChanged through the entry's TextChangedAction.
            _searchEntry.Text = "";
        }

        #region Properties
        /// <summary>
        /// Each property below follows one pattern: a one-way bindable value whose changed callback
        /// casts the bindable to DialogPicker and copies the value onto one child control.
        /// </summary>
        public static readonly BindableProperty TitleFontFamilyProperty = BindableProperty.Create(
            "TitleFontFamily",
            typeof(string),
            typeof(DialogPicker),
            default(string),
            BindingMode.OneWay,
            null,
            TitleFontFamilyChanged,
            coerceValue: default(BindableProperty.CoerceValueDelegate),
            defaultValueCreator: default(BindableProperty.CreateDefaultValueDelegate)
        );

        public static readonly BindableProperty TitleTextProperty = BindableProperty.Create(
            "TitleText",
            typeof(string),
            typeof(DialogPicker),
            default(string),
            BindingMode.OneWay,
            null,
            TitleTextChanged,
            coerceValue: default(BindableProperty.CoerceValueDelegate),
            defaultValueCreator: default(BindableProperty.CreateDefaultValueDelegate)

        );

        public static readonly Color DefaultTitleTextColor = Color.Black;
        public static readonly BindableProperty TitleTextColorProperty = BindableProperty.Create(
            "TitleTextColor",
            typeof(Color),
            typeof(DialogPicker),
            DefaultTitleTextColor,
            BindingMode.OneWay,
            null,
            TitleTextColorChanged,
            coerceValue: default(BindableProperty.CoerceValueDelegate),
            defaultValueCreator: default(BindableProperty.CreateDefaultValueDelegate)
        );

        /// <summary>
        /// The margin is bound as a string and converted in TitleTextMarginChanged. The default "5"
        /// converts to the same uniform Thickness(5) that the constructor applies directly.
        /// </summary>
        public static readonly string DefaultTitleTextMargin = "5";
        private static readonly Thickness DefaultTitleTextMarginValue = new Thickness(5);
        public static readonly BindableProperty TitleTextMarginProperty = BindableProperty.Create(
            "TitleTextMargin",
            typeof(string),
            typeof(DialogPicker),
            DefaultTitleTextMargin,
            BindingMode.OneWay,
            null,
            TitleTextMarginChanged,
            coerceValue: default(BindableProperty.CoerceValueDelegate),
            defaultValueCreator: default(BindableProperty.CreateDefaultValueDelegate)
        );

        private static readonly TextAlignment DefaultMessageHorizontalTextAlignmentValue = TextAlignment.Start;
        public static readonly string DefaultMessageHorizontalTextAlignment = DefaultMessageHorizontalTextAlignmentValue.ToString();

        /// <summary>
        /// A predicate that takes an item and the search text; its changed callback both hands it
        /// to the list view and shows or hides the search entry.
        /// </summary>
        public static readonly BindableProperty IncludeInSearchFuncProperty = BindableProperty.Create(
            nameof(IncludeInSearchFunc),
            typeof(Func<object, string, bool>),
            typeof(DialogPicker),
            default(Func<object, string, bool>),
            BindingMode.OneWay,
            null,
            IncludeSearchFuncChanged,
            coerceValue: default(BindableProperty.CoerceValueDelegate),
            defaultValueCreator: default(BindableProperty.CreateDefaultValueDelegate)
        );
        /// <summary>
        /// Write-only wrapper: the value is only used through IncludeSearchFuncChanged.
        /// </summary>
        public Func<object, string, bool> IncludeInSearchFunc
        {
            set => SetValue(IncludeInSearchFuncProperty, value);
        }

        /// <summary>
        /// Has no changed callback; the ItemTappedAction getter reads the value on each tap.
        /// </summary>
        public static readonly BindableProperty ItemTappedActionProperty = BindableProperty.Create(
            nameof(ItemTappedAction),
            typeof(Action<object>),
            typeof(DialogPicker),
            default(Action<object>),
            BindingMode.OneWay,
            null,
            null,
            coerceValue: default(BindableProperty.CoerceValueDelegate),
            defaultValueCreator: default(BindableProperty.CreateDefaultValueDelegate)
        );

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate),
            typeof(DataTemplate),
            typeof(DialogPicker),
            default(DataTemplate),
            BindingMode.OneWay,
            null,
            OnItemTemplateChanged,
            coerceValue: default(BindableProperty.CoerceValueDelegate),
            defaultValueCreator: default(BindableProperty.CreateDefaultValueDelegate)
        );
        public DataTemplate ItemTemplate
        {
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>
        /// The alignment is bound as a string and parsed by ButtonAlignmentChanged.
        /// DefaultButtonAlignment is the enum name "End", which the constructor applies as the enum
        /// value itself.
        /// </summary>
        private static readonly ButtonAlignment DefaultButtonAlignmenttValue = ButtonAlignment.End;
        public static readonly string DefaultButtonAlignment = DefaultButtonAlignmenttValue.ToString();
        public static readonly BindableProperty ButtonAlignmentProperty = BindableProperty.Create(
            "ButtonAlignment",
            typeof(string),
            typeof(DialogPicker),
            DefaultButtonAlignment,
            BindingMode.OneWay,
            null,
            ButtonAlignmentChanged,
            coerceValue: default(BindableProperty.CoerceValueDelegate),
            defaultValueCreator: default(BindableProperty.CreateDefaultValueDelegate)
        );

        /// <summary>
        /// Has no changed callback; the cancel button's Command looks the value up on each tap.
        /// </summary>
        public static readonly BindableProperty CancelCommandProperty = BindableProperty.Create(
            nameof(CancelCommand),
            typeof(ICommand),
            typeof(DialogPicker),
            default(ICommand),
            BindingMode.OneWay
        );

        /// <summary>
        /// The cancel and clear text and colour properties each forward straight to one button
        /// property; until one is set, the button keeps the text and colours it was created with.
        /// </summary>
        public static readonly BindableProperty CancelTextProperty = BindableProperty.Create(
            "CancelText",
            typeof(string),
            typeof(DialogPicker),
            default(string),
            BindingMode.OneWay,
            default(BindableProperty.ValidateValueDelegate),
            CancelTextChanged,
            default(BindableProperty.BindingPropertyChangingDelegate),
            default(BindableProperty.CoerceValueDelegate),
            default(BindableProperty.CreateDefaultValueDelegate)
        );

        public static readonly BindableProperty CancelTextColorProperty = BindableProperty.Create(
            "CancelTextColor",
            typeof(Color),
            typeof(DialogPicker),
            default(Color),
            BindingMode.OneWay,
            default(BindableProperty.ValidateValueDelegate),
            CancelTextColorPropertyChanged,
            default(BindableProperty.BindingPropertyChangingDelegate),
            default(BindableProperty.CoerceValueDelegate),
            default(BindableProperty.CreateDefaultValueDelegate)
        );

        public static readonly BindableProperty CancelButtonColorProperty = BindableProperty.Create(
            "CancelButtonColor",
            typeof(Color),
            typeof(DialogPicker),
            default(Color),
            BindingMode.OneWay,
            default(BindableProperty.ValidateValueDelegate),
            CancelButtonColorPropertyChanged,
            default(BindableProperty.BindingPropertyChangingDelegate),
            default(BindableProperty.CoerceValueDelegate),
            default(BindableProperty.CreateDefaultValueDelegate)
        );

        public static readonly BindableProperty ClearTextProperty = BindableProperty.Create(
            "ClearText",
            typeof(string),
            typeof(DialogPicker),
            default(string),
            BindingMode.OneWay,
            default(BindableProperty.ValidateValueDelegate),
            ClearTextChanged,
            default(BindableProperty.BindingPropertyChangingDelegate),
            default(BindableProperty.CoerceValueDelegate),
            default(BindableProperty.CreateDefaultValueDelegate)
        );

        public static readonly BindableProperty ClearTextColorProperty = BindableProperty.Create(
            "ClearTextColor",
            typeof(Color),
            typeof(DialogPicker),
            default(Color),
            BindingMode.OneWay,
            default(BindableProperty.ValidateValueDelegate),
            ClearTextColorChanged,
            default(BindableProperty.BindingPropertyChangingDelegate),
            default(BindableProperty.CoerceValueDelegate),
            default(BindableProperty.CreateDefaultValueDelegate)
        );

        public static readonly BindableProperty ClearButtonColorProperty = BindableProperty.Create(
            "ClearButtonColor",
            typeof(Color),
            typeof(DialogPicker),
            default(Color),
            BindingMode.OneWay,
            default(BindableProperty.ValidateValueDelegate),
            ClearButtonColorChanged,
            default(BindableProperty.BindingPropertyChangingDelegate),
            default(BindableProperty.CoerceValueDelegate),
            default(BindableProperty.CreateDefaultValueDelegate)
        );


        /// <summary>
        /// Each callback runs after the stored value changes and casts the bindable to DialogPicker
        /// to reach its private children.
        /// </summary>
        private static void TitleFontFamilyChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((DialogPicker)bindable)._title.FontFamily = (string)newValue;

        private static void TitleTextChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((DialogPicker)bindable)._title.Text = (string)newValue;

        private static void TitleTextColorChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((DialogPicker)bindable)._title.TextColor = (Color)newValue;

        private static void TitleTextMarginChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // ThicknessTypeConverter accepts one, two or four comma-separated numbers. For
            // example, "5" gives 5 on every side, "5,10" gives 5 left and right and 10 top and
            // bottom, and "1,2,3,4" gives left, top, right and bottom. A string it cannot parse
            // throws here, leaving the title margin unchanged.
            var margin = (Thickness)new ThicknessTypeConverter().ConvertFromInvariantString((string)newValue);
            ((DialogPicker)bindable)._title.Margin = margin;
        }

        /// <summary>
        /// Passes the items to the searchable list; this is a plain method rather than a bindable
        /// property, so callers must invoke it in code.
        /// </summary>
        public void SetSearchSet(IEnumerable searchSet)
        {
            _searchListView.SetSearchSet(searchSet);
        }

        private static void IncludeSearchFuncChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null function removes the filter from the list and hides the entry; any non-null
            // function shows the entry.
            var dialog = ((DialogPicker)bindable);
            var includeInSearchFunc = ((Func<object, string, bool>)newValue);
            dialog._searchListView.IncludeInSearchFunc = includeInSearchFunc;
            dialog._searchEntry.IsVisible = includeInSearchFunc != null;
        }

        public Action<object> ItemTappedAction
        {
            get => (Action<object>)GetValue(ItemTappedActionProperty);
            set => SetValue(ItemTappedActionProperty, value);
        }

        private static void OnItemTemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DialogPicker)bindable)._searchListView.ItemTemplate = (DataTemplate)newValue;
        }

        private static void ButtonAlignmentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var dialog = (DialogPicker)bindable;
            // Enum.Parse is case-sensitive here and throws for a null or unknown name such as
            // "Middle". A numeric string such as "42" parses to an undefined value and reaches the
            // default branch of AlignButtons.
            var buttonAlignment = (ButtonAlignment)Enum.Parse(typeof(ButtonAlignment), (string)newValue);
            dialog.AlignButtons(buttonAlignment);
        }

        /// <summary>
        /// Each case sets both column widths, both button alignments and the grid's own alignment,
        /// so switching alignment never leaves settings from the previous case behind. Column 0
        /// holds the clear button and column 1 holds the cancel button.
        /// </summary>
        private void AlignButtons(ButtonAlignment alignment)
        {
            switch (alignment)
            {
                // Two equal star columns split the width in half, and each button sits centered in
                // its own half.
                case ButtonAlignment.Centered:
                    _navButtons.ColumnDefinitions[0].Width = GridLength.Star;
                    _navButtons.ColumnDefinitions[1].Width = GridLength.Star;
                    _clearButton.HorizontalOptions = LayoutOptions.Center;
                    _cancelbutton.HorizontalOptions = LayoutOptions.Center;
                    _navButtons.HorizontalOptions = LayoutOptions.Fill;
                    break;

                // Both columns shrink to fit their buttons and the grid itself is centered, so the
                // two buttons sit together in the middle, separated only by the 5-unit column
                // spacing.
                case ButtonAlignment.CombinedCenter:
                    _navButtons.ColumnDefinitions[0].Width = GridLength.Auto;
                    _navButtons.ColumnDefinitions[1].Width = GridLength.Auto;
                    _clearButton.HorizontalOptions = LayoutOptions.End;
                    _cancelbutton.HorizontalOptions = LayoutOptions.Start;
                    _navButtons.HorizontalOptions = LayoutOptions.Center;
                    break;

                // Two equal star columns, with each button stretched across its whole half.
                case ButtonAlignment.Fill:
                    _navButtons.ColumnDefinitions[0].Width = GridLength.Star;
                    _navButtons.ColumnDefinitions[1].Width = GridLength.Star;
                    _clearButton.HorizontalOptions = LayoutOptions.Fill;
                    _cancelbutton.HorizontalOptions = LayoutOptions.Fill;
                    _navButtons.HorizontalOptions = LayoutOptions.Fill;
                    break;

                // Column 0 fits the clear button and column 1 takes the rest; with both buttons
                // and the grid at Start, cancel sits right after clear on the left.
                case ButtonAlignment.Start:
                    _navButtons.ColumnDefinitions[0].Width = GridLength.Auto;
                    _navButtons.ColumnDefinitions[1].Width = GridLength.Star;
                    _clearButton.HorizontalOptions = LayoutOptions.Start;
                    _cancelbutton.HorizontalOptions = LayoutOptions.Start;
                    _navButtons.HorizontalOptions = LayoutOptions.Start;
                    break;

                // Mirror of Start: clear is pushed to the right edge of the wide column 0 and
                // cancel follows in the fitted column 1, so both end up on the right.
                case ButtonAlignment.End:
                    _navButtons.ColumnDefinitions[0].Width = GridLength.Star;
                    _navButtons.ColumnDefinitions[1].Width = GridLength.Auto;
                    _clearButton.HorizontalOptions = LayoutOptions.End;
                    _cancelbutton.HorizontalOptions = LayoutOptions.End;
                    _navButtons.HorizontalOptions = LayoutOptions.End;
                    break;

                // Equal halves, with clear at the end of the left half and cancel at the start of
                // the right half, so the pair meets in the middle.
                case ButtonAlignment.PushedIn:
                    _navButtons.ColumnDefinitions[0].Width = GridLength.Star;
                    _navButtons.ColumnDefinitions[1].Width = GridLength.Star;
                    _clearButton.HorizontalOptions = LayoutOptions.End;
                    _cancelbutton.HorizontalOptions = LayoutOptions.Start;
                    _navButtons.HorizontalOptions = LayoutOptions.Fill;
                    break;

                // Clear hugs the left edge in a fitted column while cancel is pushed to the right
                // end of the wide column, placing the buttons at opposite edges.
                case ButtonAlignment.PushedOut:
                    _navButtons.ColumnDefinitions[0].Width = GridLength.Auto;
                    _navButtons.ColumnDefinitions[1].Width = GridLength.Star;
                    _clearButton.HorizontalOptions = LayoutOptions.Start;
                    _cancelbutton.HorizontalOptions = LayoutOptions.End;
                    _navButtons.HorizontalOptions = LayoutOptions.Fill;
                    break;

                // Reached only for an enum value outside the named cases, such as one parsed from
                // a numeric string; the layout is then left as it was.
                default:
                    Log.Critical($"string value {alignment} is not a valid button alignment.");
                    break;
            }
        }

        public ICommand CancelCommand
        {
            get => (ICommand)GetValue(CancelCommandProperty);
            set => SetValue(CancelCommandProperty, value);
        }

        private static void CancelTextChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((DialogPicker)bindable)._cancelbutton.Text = (string)newValue;

        private static void CancelTextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((DialogPicker)bindable)._cancelbutton.TextColor = ((Color)newValue);

        private static void CancelButtonColorPropertyChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((DialogPicker)bindable)._cancelbutton.BackgroundColor = ((Color)newValue);

        private static void ClearTextChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((DialogPicker)bindable)._clearButton.Text = (string)newValue;

        private static void ClearTextColorChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((DialogPicker)bindable)._clearButton.TextColor = ((Color)newValue);

        private static void ClearButtonColorChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((DialogPicker)bindable)._clearButton.BackgroundColor = ((Color)newValue);

        #endregion Properties
    }
}
