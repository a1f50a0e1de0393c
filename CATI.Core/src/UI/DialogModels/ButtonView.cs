/*
 * Selectable button item that adds a selection flag to KeyTranslation and derives its background
 * colour from that flag. The colour is computed on each read, so the Selected setter also has to
 * announce BackgroundColor.
 */
using CATI.Core.UI.Components;
using CATI.Core.UI.ViewModels;
using GarmeRia.UI.Common.Extensions;

namespace CATI.Core.UI.DialogModels
{
    public class ButtonView : KeyTranslation
    {
        private bool _selected;

        public bool Selected
        {
            get => _selected;
            set
            {
                if (SetProperty(ref _selected, value))
                {
                    // BackgroundColor has no field of its own, so its change is raised here, and
                    // only when SetProperty returns true.
                    NotifyWatchers("BackgroundColor");
                }
            }
        }

        public Xamarin.Forms.Color BackgroundColor
        {
            get
            {
                return Selected ? Xamarin.Forms.Application.Current.GetResourceColor("ExtraSelectedButtonColor", Xamarin.Forms.Color.DarkBlue) :
                    Xamarin.Forms.Application.Current.GetResourceColor("ExtraUnselectedButtonColor", Xamarin.Forms.Color.LightBlue);
            }
        }

        public ButtonView(int id, string key, string translation = null) : base(id, key, translation)
        { }
    }
}
