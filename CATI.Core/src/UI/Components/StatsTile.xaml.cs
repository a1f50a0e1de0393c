/*
 * A Grid-based tile that shows a title, an actual value and a goal separated by a slash element, a
 * percent, and three tag labels, all taken from named elements in its XAML. Each shown value is a
 * bindable property whose changed callback copies the new value into a private backing field and
 * then into the matching element. The constructor loads the XAML first and then writes the backing
 * fields into the elements. Text color reaches several of these elements through one shared helper
 * that both the constructor and the color callback call.
 */
using CATI.Core.Resources.Fonts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Components
{
    public partial class StatsTile : Grid
    {
        /// <summary>
        /// Serves both as the TextColor property default and as the starting value of _textColor,
        /// so the field and the property agree before any change arrives.
        /// </summary>
        public static readonly Color DEFAULT_TITLE_COLOR = Color.Black;

        /// <summary>
        /// Xamarin.Forms calls propertyChanged only when the new value differs from the old one, so
        /// assigning the current color again does not reach SetTextColor.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
                                                                        "TextColor",
                                                                        typeof(Color),
                                                                        typeof(StatsTile),
                                                                        defaultValue: DEFAULT_TITLE_COLOR,
                                                                        propertyChanged: OnTextColorChanged,
                                                                        defaultBindingMode: BindingMode.TwoWay
                                                                    );

        /// <summary>
        /// With a null default, the callback first runs when a non-null string is assigned;
        /// assigning null while the value is already null triggers nothing.
        /// </summary>
        public static readonly BindableProperty ActualProperty = BindableProperty.Create(
                                                                    "Actual",
                                                                    typeof(string),
                                                                    typeof(StatsTile),
                                                                    defaultValue: null,
                                                                    propertyChanged: ActualChanged,
                                                                    defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty GoalProperty = BindableProperty.Create(
                                                                    "Goal",
                                                                    typeof(string),
                                                                    typeof(StatsTile),
                                                                    defaultValue: null,
                                                                    propertyChanged: GoalChanged,
                                                                    defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty PercentProperty = BindableProperty.Create(
                                                                    "Percent",
                                                                    typeof(string),
                                                                    typeof(StatsTile),
                                                                    defaultValue: null,
                                                                    propertyChanged: PercentChanged,
                                                                    defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Like the other string properties, Title starts as null and binds two-way by default.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
                                                                    "Title",
                                                                    typeof(string),
                                                                    typeof(StatsTile),
                                                                    defaultValue: null,
                                                                    propertyChanged: TitleChanged,
                                                                    defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ActualTagProperty = BindableProperty.Create(
                                                                    "ActualTag",
                                                                    typeof(string),
                                                                    typeof(StatsTile),
                                                                    defaultValue: null,
                                                                    propertyChanged: ActualTagChanged,
                                                                    defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty GoalTagProperty = BindableProperty.Create(
                                                                    "GoalTag",
                                                                    typeof(string),
                                                                    typeof(StatsTile),
                                                                    defaultValue: null,
                                                                    propertyChanged: GoalTagChanged,
                                                                    defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty PercentTagProperty = BindableProperty.Create(
                                                                    "PercentTag",
                                                                    typeof(string),
                                                                    typeof(StatsTile),
                                                                    defaultValue: null,
                                                                    propertyChanged: PercentTagChanged,
                                                                    defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// These fields mirror the last value each changed callback received, and
        /// InitializePresetVariables reads them; they are not read back by the public getters.
        /// </summary>
        private Color _textColor = StatsTile.DEFAULT_TITLE_COLOR;
        private string _actual;
        private string _goal;
        private string _percent;
        private string _title;
        private string _actualTag;
        private string _goalTag;
        private string _percentTag;

        /// <summary>
        /// InitializeComponent must come first because it creates the named elements that
        /// InitializePresetVariables writes to. On a new instance the fields still hold their
        /// initial values, so this step applies black text and null texts.
        /// </summary>
        public StatsTile()
        {
            InitializeComponent();
            InitializePresetVariables();
        }

        /// <summary>
        /// Copies each backing field into its element so the visuals start from the stored state
        /// rather than from the XAML values.
        /// </summary>
        private void InitializePresetVariables() {
            SetTextColor(_textColor);
            LabelTitle.Text = _title;
            LabelActual.Text = _actual;
            LabelGoal.Text = _goal;
            LabelGoal.Text = _percent;
            TagActual.Text = _actualTag;
            TagGoal.Text = _goalTag;
            TagPercent.Text = _percentTag;
        }

        /// <summary>
        /// The getter reads the bindable store, so it returns the default black until another value
        /// is set.
        /// </summary>
        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        /// <summary>
        /// Every callback in this class follows the same steps: cast the bindable to StatsTile,
        /// cast the new value, record it in the backing field, then push it to the visual.
        /// </summary>
        private static void OnTextColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (StatsTile)bindable;
            var color = (Color)newValue;
            control._textColor = color;
            control.SetTextColor(color);
        }

        /// <summary>
        /// Colors six elements: title, actual, slash, goal, actual tag and goal tag. LabelPercent
        /// and TagPercent are not touched here. Each null check skips an element that does not
        /// exist yet, so an early call changes nothing visible.
        /// </summary>
        private void SetTextColor(Color color)
        {
            if(LabelTitle!=null)
                LabelTitle.TextColor = color;
            if (LabelActual != null)
                LabelActual.TextColor = color;
            if (LabelSlash != null)
                LabelSlash.TextColor = color;
            if (LabelGoal != null)
                LabelGoal.TextColor = color;
            if (TagActual != null)
                TagActual.TextColor = color;
            if (TagGoal != null)
                TagGoal.TextColor = color;
        }

        /// <summary>
        /// Setting Actual runs ActualChanged only when the string differs from the stored value.
        /// </summary>
        public string Actual
        {
            get { return (string)GetValue(ActualProperty); }
            set { SetValue(ActualProperty, value); }
        }

        /// <summary>
        /// Updates LabelActual directly instead of through a XAML binding, so the label shows
        /// whatever string is passed, including null.
        /// </summary>
        private static void ActualChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (StatsTile)bindable;
            var value = (string)newValue;
            control._actual = value;
            // If LabelActual has not been created yet, the value is kept only in _actual and
            // reaches the label when InitializePresetVariables runs.
            if (control.LabelActual !=null)
                control.LabelActual.Text = value;
        }

        public string Goal
        {
            get { return (string)GetValue(GoalProperty); }
            set { SetValue(GoalProperty, value); }
        } 

        /// <summary>
        /// Updates LabelGoal; for a tile showing "45 / 60", Goal carries "60" while the slash
        /// element supplies the separator.
        /// </summary>
        private static void GoalChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (StatsTile)bindable;
            var value = (string)newValue;
            control._goal = value;
            if (control.LabelGoal != null)
                control.LabelGoal.Text = value;
        }

        public string Percent
        {
            get { return (string)GetValue(PercentProperty); }
            set { SetValue(PercentProperty, value); }
        }

        /// <summary>
        /// Targets LabelPercent, which InitializePresetVariables does not write to, so a percent
        /// shows only after this callback has run.
        /// </summary>
        private static void PercentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (StatsTile)bindable;
            var value = (string)newValue;
            control._percent = value;
            if (control.LabelPercent != null)
                control.LabelPercent.Text = value;
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value);}
        }

        /// <summary>
        /// Updates LabelTitle, the element that the title text and text color both reach.
        /// </summary>
        private static void TitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (StatsTile)bindable;
            var value = (string)newValue;
            control._title = value;
            if (control.LabelTitle != null)
                control.LabelTitle.Text = value;
        }

        public string ActualTag
        {
            get { return (string)GetValue(ActualTagProperty); }
            set { SetValue(ActualTagProperty, value); }
        }

        /// <summary>
        /// Copies the value into TagActual, which SetTextColor also recolors.
        /// </summary>
        private static void ActualTagChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (StatsTile)bindable;
            var value = (string)newValue;
            control._actualTag = value;
            if (control.TagActual != null)
                control.TagActual.Text = value;
        }
        public string GoalTag
        {
            get { return (string)GetValue(GoalTagProperty); }
            set { SetValue(GoalTagProperty, value); }
        }
        /// <summary>
        /// Copies the value into TagGoal, which SetTextColor also recolors.
        /// </summary>
        private static void GoalTagChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (StatsTile)bindable;
            var value = (string)newValue;
            control._goalTag = value;
            if (control.TagGoal != null)
                control.TagGoal.Text = value;
        }
        public string PercentTag
        {
            get { return (string)GetValue(PercentTagProperty); }
            set { SetValue(PercentTagProperty, value); }
        }
        /// <summary>
        /// Copies the value into TagPercent; SetTextColor does not recolor this element.
        /// </summary>
        private static void PercentTagChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (StatsTile)bindable;
            var value = (string)newValue;
            control._percentTag = value;
            if (control.TagPercent != null)
                control.TagPercent.Text = value;
        }
    }
}
