/*
 * Shows a collection of RoleItem entries in the Stack child through a bindable layout and reports
 * which of them are selected. Setting the bindable Source property runs SourceChanged, which
 * stores the collection in _source and gives it to Stack once Stack exists. The constructor loads
 * the XAML and then applies any stored collection. GetSelectedItems reads Source and keeps the
 * items that are selected.
 */
using System.Collections.Generic;
using CATI.Core.UI.DialogModels;
using GarmeRia.UI.Common.Resources.Fonts;
using GarmeRia.Package.Translator;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Font = GarmeRia.UI.Common.Resources.Fonts.Font;

namespace CATI.Core.UI.Dialog {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class RoleSelector : Grid {

        public static readonly BindableProperty SourceProperty = 
            BindableProperty.Create (nameof(Source),
            typeof(IEnumerable<RoleItem>),
            typeof(RoleSelector),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: SourceChanged);
        IEnumerable<RoleItem> _source;
        public RoleSelector () {
            InitializeComponent ();
            InitializePresetVariables ();
        }
        void InitializePresetVariables () {
            // Only applies a collection that SourceChanged stored while Stack was still null.
            if (_source != null) {
                BindableLayout.SetItemsSource (Stack, _source);
            }
        }
        public IList<RoleItem> GetSelectedItems() {
	        IList<RoleItem> selectedItems = new List<RoleItem>();

	        // A null Source gives an empty list, not null.
	        if (Source != null) {
		        foreach (var item in Source) {
			        // Null entries and unselected items are skipped.
			        if (item?.IsSelected == true) {
				        selectedItems.Add(item);
			        }
		        }
	        }
	        return selectedItems;
        }
        public IEnumerable<RoleItem> Source {
            get => (IEnumerable<RoleItem>) GetValue (SourceProperty);
            set => SetValue (SourceProperty, value);
        }
        static void SourceChanged (BindableObject bindable, object oldValue, object newValue) {
            var x = (IEnumerable<RoleItem>) newValue;
            var view = (RoleSelector) bindable;
            view._source = x;
            // If Stack is not built yet, the collection waits in _source for
            // InitializePresetVariables.
            if (view.Stack != null) {
                BindableLayout.SetItemsSource (view.Stack, x);
            }
        }
    }
}
