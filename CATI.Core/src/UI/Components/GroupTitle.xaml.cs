/*
 * GroupTitle is a StackLayout that shows its bindable Title and TitleColor values on a child label
 * named LabelTitle. Each change callback stores the new value in a backing field and writes it to
 * the label only once the label exists. The constructor then copies the stored fields onto the
 * label, so values set while the label was still null are not lost.
 */
using System;
using Xamarin.Forms;

namespace CATI.Core.UI.Components
{
    /// <summary>
    /// GroupTitle UI customization.
    /// </summary>
    public partial class GroupTitle : StackLayout
    {
        public static readonly Color DEFAULT_TITLE_COLOR = Color.Black;

        #region Bindable Properties

        public static readonly BindableProperty TitleProperty = 
            BindableProperty.Create(
                propertyName: "Title",
                returnType: typeof(string),
                declaringType: typeof(GroupTitle),
                defaultValue: default(string),
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: TitleChanged);

        public static readonly BindableProperty TitleColorProperty = 
            BindableProperty.Create(
                propertyName: "TitleColor",
                returnType: typeof(Color),
                declaringType: typeof(GroupTitle),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: TitleColorChanged);

        #endregion

        private string _title;
        /// <summary>
        /// Starts as black, so the label is black until TitleColor is set.
        /// </summary>
        private Color _titleColor = DEFAULT_TITLE_COLOR;

        public GroupTitle()
        {
            InitializeComponent();

            // Must run after InitializeComponent, because LabelTitle is only usable once the
            // component has been initialized.
            InitializePresetVariables();
        }

        private void InitializePresetVariables()
        {
            LabelTitle.Text = _title;
            LabelTitle.TextColor = _titleColor;
        }

        #region Bindable Properties Accessors

        public String Title
        {
            get => (String) GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        private static void TitleChanged(BindableObject bindable, Object oldValue, Object newValue)
        {
            var component = (GroupTitle) bindable;
            var title = (String) newValue;
            // The field keeps the value so InitializePresetVariables can apply it if the label was
            // not yet available.
            component._title = title;

            // LabelTitle can still be null when the callback runs, so the label update is skipped
            // and only the field is kept.
            if (component.LabelTitle != null)
            {
                component.LabelTitle.Text = title;
            }
        }

        public Color TitleColor
        {
            get => (Color) GetValue(TitleColorProperty);
            set => SetValue(TitleColorProperty, value);
        }

        private static void TitleColorChanged(BindableObject bindable, Object oldValue, Object newValue)
        {
            var component = (GroupTitle) bindable;
            var titleColor = (Color) newValue;
            component._titleColor = titleColor;

            if (component.LabelTitle != null)
            {
                component.LabelTitle.TextColor = titleColor;
            }
        }

        #endregion
    }
}
