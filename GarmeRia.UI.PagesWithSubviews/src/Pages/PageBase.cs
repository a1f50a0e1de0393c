using System.Collections.Generic;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace GarmeRia.UI.PagesWithSubviews.Pages
{
    /// <summary>
    /// A page made of subview slots, driven by the <see cref="PageBaseController"/> it takes as its
    /// binding context. Every page has a body slot, a loading overlay slot shown while the
    /// controller is busy, and an alert slot over everything.
    /// </summary>
    public class PageBase : ContentPage
    {
        private readonly Dictionary<int, ContentView> _slots = new Dictionary<int, ContentView>();

        /// <summary>
        /// Builds the page with its layout grid; the subclass adds the body and its other slots.
        /// </summary>
        protected PageBase()
        {
            SlotGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            Content = SlotGrid;
        }

        /// <summary>
        /// The grid the slots are placed in.
        /// </summary>
        protected Grid SlotGrid { get; }

        /// <summary>
        /// The controller this page is bound to.
        /// </summary>
        public PageBaseController Controller => BindingContext as PageBaseController;

        /// <summary>
        /// The busy flag of the controller; while set, the loading overlay shows.
        /// </summary>
        public new bool IsBusy
        {
            get => Controller?.IsBusy == true;
            set
            {
                if (Controller != null)
                {
                    Controller.IsBusy = value;
                }
            }
        }

        /// <summary>
        /// Adds a slot to the layout at the given rows. The loading overlay slot is shown only
        /// while the controller is busy, the alert slot only while it holds a view.
        /// </summary>
        protected void AddSlot(int key, int row, int rowSpan)
        {
            var slot = new ContentView();
            if (key == (int)PageViewType.LoadingOverlay)
            {
                slot.SetBinding(IsVisibleProperty, nameof(PageBaseController.IsBusy));
            }
            else if (key == (int)PageViewType.Alert)
            {
                slot.IsVisible = false;
            }

            Grid.SetRow(slot, row);
            Grid.SetRowSpan(slot, rowSpan);
            SlotGrid.Children.Add(slot);
            _slots.Add(key, slot);
        }

        /// <summary>
        /// Shows a view in a slot of this page (null empties it). Throws when the page has no such
        /// slot.
        /// </summary>
        public void ShowSubview(int key, View view)
        {
            if (!_slots.TryGetValue(key, out ContentView slot))
            {
                throw new KeyNotFoundException($"{GetType().Name} has no subview slot {key}");
            }

            slot.Content = view;
            if (key == (int)PageViewType.Alert)
            {
                slot.IsVisible = view != null;
            }
        }

        /// <summary>
        /// Called when the application comes to the foreground with this page.
        /// </summary>
        public virtual void OnShow()
        {
            Controller?.OnShow();
        }

        /// <summary>
        /// Called when this page goes out of sight: the application goes to the background, or another
        /// page replaces it.
        /// </summary>
        public virtual void OnHide()
        {
            Controller?.OnHide();
        }

        /// <summary>
        /// Binds a new controller: it is told of this page and loads its subviews.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Controller != null)
            {
                Controller.OnBound(this);
                Controller.OnLoad();
            }
        }

        /// <summary>
        /// Passes the appearing of the page on to its controller.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Controller?.OnAppearing();
        }

        /// <summary>
        /// Passes the disappearing of the page on to its controller.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Controller?.OnDisappearing();
        }

        /// <summary>
        /// The device's back button goes to the controller; true when it handled it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return Controller?.OnBackButton() == true;
        }
    }
}
