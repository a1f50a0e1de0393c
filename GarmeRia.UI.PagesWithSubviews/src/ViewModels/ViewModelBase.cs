using GarmeRia.UI.Common.ViewModels;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Pages;

namespace GarmeRia.UI.PagesWithSubviews.ViewModels
{
    /// <summary>
    /// Base of the view models of subviews. The page controller that shows the view hands itself
    /// and its page to the view model and tells it of the page's life cycle.
    /// </summary>
    public class ViewModelBase : NotifyBase
    {
        private bool _isBusy;

        /// <summary>
        /// The controller whose page shows this view model's view; set when the view is loaded
        /// into a subview slot.
        /// </summary>
        public PageBaseController PageController { get; internal set; }

        /// <summary>
        /// The page that shows this view model's view; set by <see cref="OnLoad"/>.
        /// </summary>
        public PageBase Page { get; private set; }

        /// <summary>
        /// True while the view model is working.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        /// <summary>
        /// Called when the view is loaded into a slot of a bound page.
        /// </summary>
        public virtual void OnLoad(PageBase page)
        {
            Page = page;
        }

        /// <summary>
        /// Called when the view is shown: after it is loaded, and when the application comes back
        /// to the foreground.
        /// </summary>
        public virtual void OnShow()
        {
        }

        /// <summary>
        /// Called when the view leaves its slot, and when the application goes to the background.
        /// </summary>
        public virtual void OnHide()
        {
        }

        /// <summary>
        /// Called when the page appears, or when the view is loaded into a page on screen.
        /// </summary>
        public virtual void OnAppearing()
        {
        }

        /// <summary>
        /// Called when the page disappears, or when the view leaves a page on screen.
        /// </summary>
        public virtual void OnDisappearing()
        {
        }

        /// <summary>
        /// The back button while this view is the body; returns true when handled. Not handled by
        /// default.
        /// </summary>
        public virtual bool OnBackButton()
        {
            return false;
        }
    }
}
