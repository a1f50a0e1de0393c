using System.Collections.Generic;
using System.Linq;
using GarmeRia.UI.Common.ViewModels;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;
using GarmeRia.UI.PagesWithSubviews.ViewModels;
using Xamarin.Forms;

namespace GarmeRia.UI.PagesWithSubviews.Controllers
{
    /// <summary>
    /// The binding context of a <see cref="PageBase"/>: it holds the view shown in each subview slot
    /// of the page and passes the page's life cycle on to the view models of those views.
    /// </summary>
    public class PageBaseController : NotifyBase
    {
        private readonly Dictionary<int, View> _subviews = new Dictionary<int, View>();
        private bool _isBusy;
        private bool _isBackAvailable;
        private bool _isAppeared;
        private readonly List<ViewModelBase> _showOnAppearing = new List<ViewModelBase>();

        /// <summary>
        /// The page this controller is bound to; null until the page takes it as binding context.
        /// </summary>
        public PageBase PageBase { get; private set; }

        /// <summary>
        /// True while the page is working; the page shows its loading overlay meanwhile.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        /// <summary>
        /// Whether the page offers a way back from the current body.
        /// </summary>
        public bool IsBackAvailable
        {
            get => _isBackAvailable;
            set => SetProperty(ref _isBackAvailable, value);
        }

        /// <summary>
        /// The view in the body slot.
        /// </summary>
        public View Body => GetSubview((int)PageViewType.Body);

        /// <summary>
        /// Returns the view in the body slot.
        /// </summary>
        public View GetBody()
        {
            return Body;
        }

        /// <summary>
        /// Returns the view in a slot, or null when the slot is empty.
        /// </summary>
        public View GetSubview(int key)
        {
            return _subviews.TryGetValue(key, out View view) ? view : null;
        }

        /// <summary>
        /// Puts a view into the body slot.
        /// </summary>
        public void LoadBody(View view)
        {
            LoadSubview((int)PageViewType.Body, view);
        }

        /// <summary>
        /// Puts a view into a slot of the page (null empties it). The view model of the view that
        /// leaves is hidden; the view model of the new view gets this controller and, once the page
        /// is bound, is loaded and shown.
        /// </summary>
        public virtual void LoadSubview(int key, View view)
        {
            View old = GetSubview(key);
            PageBase?.ShowSubview(key, view);
            _subviews[key] = view;

            if (old?.BindingContext is ViewModelBase oldViewModel)
            {
                if (_isAppeared)
                {
                    oldViewModel.OnDisappearing();
                }
                oldViewModel.OnHide();
            }

            if (view?.BindingContext is ViewModelBase viewModel)
            {
                viewModel.PageController = this;
                if (PageBase != null)
                {
                    Start(viewModel);
                }
            }
        }

        /// <summary>
        /// Called when a page takes this controller as its binding context; shows the views loaded
        /// so far on that page.
        /// </summary>
        public virtual void OnBound(PageBase page)
        {
            PageBase = page;
            foreach (var subview in _subviews.ToList())
            {
                page.ShowSubview(subview.Key, subview.Value);
                if (subview.Value?.BindingContext is ViewModelBase viewModel)
                {
                    Start(viewModel);
                }
            }
        }

        /// <summary>
        /// Called once the page is bound; controllers load their starting subviews here.
        /// </summary>
        public virtual void OnLoad()
        {
        }

        /// <summary>
        /// Called when the page is taken off screen for another page.
        /// </summary>
        public virtual void OnUnload()
        {
        }

        /// <summary>
        /// Called when the page appears; passed on to every subview's view model.
        /// </summary>
        public virtual void OnAppearing()
        {
            _isAppeared = true;
            foreach (var viewModel in ViewModels())
            {
                viewModel.OnAppearing();
            }

            foreach (var viewModel in ViewModels().Where(_showOnAppearing.Remove))
            {
                viewModel.OnShow();
            }
        }

        /// <summary>
        /// Called when the page disappears; passed on to every subview's view model.
        /// </summary>
        public virtual void OnDisappearing()
        {
            _isAppeared = false;
            foreach (var viewModel in ViewModels())
            {
                viewModel.OnDisappearing();
            }
        }

        /// <summary>
        /// Called when the application comes back to the foreground; passed on to every subview's
        /// view model.
        /// </summary>
        public virtual void OnShow()
        {
            _showOnAppearing.Clear();
            foreach (var viewModel in ViewModels())
            {
                viewModel.OnShow();
            }
        }

        /// <summary>
        /// Called when the application goes to the background; passed on to every subview's view
        /// model.
        /// </summary>
        public virtual void OnHide()
        {
            foreach (var viewModel in ViewModels())
            {
                viewModel.OnHide();
            }
        }

        /// <summary>
        /// The back button: the body's view model decides. Returns true when it was handled.
        /// </summary>
        public virtual bool OnBackButton()
        {
            return Body?.BindingContext is ViewModelBase viewModel && viewModel.OnBackButton();
        }

        private void Start(ViewModelBase viewModel)
        {
            viewModel.OnLoad(PageBase);
            if (_isAppeared)
            {
                viewModel.OnAppearing();
                viewModel.OnShow();
            }
            else
            {
                // A view loaded before its page is on screen is shown once the page appears.
                _showOnAppearing.Add(viewModel);
            }
        }

        private List<ViewModelBase> ViewModels()
        {
            return _subviews.Values.Select(v => v?.BindingContext).OfType<ViewModelBase>().ToList();
        }
    }
}
