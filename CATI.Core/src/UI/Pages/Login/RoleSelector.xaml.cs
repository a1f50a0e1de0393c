/*
 * Shows a bound collection of RoleItem objects through the bindable layout Stack and reports which
 * of them are selected. Assigning Source runs SourceChanged, which stores the collection in
 * _source and, once Stack exists, makes it the layout's item source; the constructor hands any
 * stored _source to Stack after InitializeComponent.
 */
namespace CATI.Core.UI.Pages.Login
{
    using System.Collections;
    using System.Collections.Generic;
    using Xamarin.Forms;

    public partial class RoleSelector
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(IEnumerable<RoleItem>), typeof(RoleSelector), default(IEnumerable<RoleItem>), propertyChanged: SourceChanged);

        /// <summary>
        /// Latest Source value, written only by SourceChanged.
        /// </summary>
        private IEnumerable<RoleItem> _source;

        public RoleSelector()
        {
            InitializeComponent();
            InitializePresetVariables();
        }

        private void InitializePresetVariables()
        {
            if (_source != null)
            {
                BindableLayout.SetItemsSource(Stack, _source);
            }
        }

        public IList<RoleItem> GetSelectedItems()
        {
            var tempList = new List<RoleItem>();

            // The result is always a new list, and it is empty when Source is null.
            if (Source != null)
            {
                foreach (var roleItem in Source)
                {
                    // Null entries are skipped, and only items whose IsSelected is true are kept,
                    // in Source order.
                    if (roleItem?.IsSelected == true)
                    {
                        tempList.Add(roleItem);
                    }
                }
            }

            return tempList;
        }

        public IEnumerable<RoleItem> Source
        {
            get => (IEnumerable<RoleItem>)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        private static void SourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var newValueCollection = (IEnumerable<RoleItem>)newValue;
            var control = (RoleSelector)bindable;
            control._source = newValueCollection;

            // Stack is null until InitializeComponent has run, but the value is still kept in
            // _source.
            if (control.Stack != null)
            {
                BindableLayout.SetItemsSource(control.Stack, newValueCollection);
            }
        }
    }
}
