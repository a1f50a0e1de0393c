/*
 * ListOption is a selectable list item built on KeyTranslation that adds a comment flag, a
 * demographic name and value, and a pair of colours. Color is computed from IsSelected and returns
 * one of the two stored colours. Every setter goes through SetProperty. When a change alters the
 * colour currently shown, the setter also calls NotifyWatchers("Color") so that bindings to the
 * computed property refresh. Selected options default to LightGray and unselected ones to DarkGray
 * unless the constructor is given other colours.
 */
using Xamarin.Forms;

namespace CATI.Core.UI.Components
{
    public class ListOption : KeyTranslation
    {
        private bool _commentRequired = false;
        private string _demographicName = null;
        private string _demographicValue = null;
        private bool _selected = false;

        private Color _selectedColor = Color.LightGray;
        private Color _unselectedColor = Color.DarkGray;

        /// <summary>
        /// A null colour argument keeps its default. The demographic values are assigned through
        /// their properties, so SetProperty runs for them as well.
        /// </summary>
        public ListOption(int id, string key, string translation = null, string demographicName = null, string demographicValue = null, Color? selected = null, Color? unselected = null) : base(id, key, translation)
        {
            DemographicName = demographicName;
            DemographicValue = demographicValue;

            if (selected.HasValue) _selectedColor = selected.Value;
            if (unselected.HasValue) _unselectedColor = unselected.Value;
        }

        public bool CommentRequired
        {
            get { return _commentRequired; }
            set { SetProperty(ref _commentRequired, value); }
        }

        public string DemographicName
        {
            get { return _demographicName; }
            set { SetProperty(ref _demographicName, value); }
        }

        public string DemographicValue
        {
            get { return _demographicValue; }
            set { SetProperty(ref _demographicValue, value); }
        }

        public bool IsSelected
        {
            get { return _selected; }
            set
            {
                // SetProperty reports whether the value actually changed. Color has no setter of
                // its own, so it only gets a change notice from here.
                var changed = SetProperty(ref _selected, value);
                if (changed)
                {
                    NotifyWatchers("Color");
                }
            }
        }

        public Color SelectedColor
        {
            get
            {
                return _selectedColor;
            }
            set
            {
                var changed = SetProperty(ref _selectedColor, value);
                // Changing the selected colour while the item is unselected leaves Color
                // unchanged, so no notice is raised.
                if (changed && IsSelected)
                {
                    NotifyWatchers("Color");
                }
            }
        }

        public Color UnselectedColor
        {
            get
            {
                return _unselectedColor;
            }
            set
            {
                var changed = SetProperty(ref _unselectedColor, value);
                if (changed && !IsSelected)
                {
                    NotifyWatchers("Color");
                }
            }
        }

        /// <summary>
        /// With the default colours, a selected item returns LightGray and an unselected one
        /// returns DarkGray.
        /// </summary>
        public Color Color => IsSelected ? SelectedColor : UnselectedColor;
    }
}
