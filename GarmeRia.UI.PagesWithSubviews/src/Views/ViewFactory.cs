using System;
using System.Collections.Generic;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace GarmeRia.UI.PagesWithSubviews.Views
{
    /// <summary>
    /// The view factory: it remembers which view shows which view model, and registers the view
    /// models in the container so that they are made with their services.
    /// </summary>
    public class ViewFactory : IViewFactory
    {
        private readonly IInversionOfControl _ioc;
        private readonly Dictionary<Type, Type> _views = new Dictionary<Type, Type>();

        /// <summary>
        /// Creates a factory whose view models come from <paramref name="ioc"/>; register views
        /// before the container is built.
        /// </summary>
        public ViewFactory(IInversionOfControl ioc)
        {
            _ioc = ioc ?? throw new ArgumentNullException(nameof(ioc));
        }

        /// <inheritdoc />
        public void RegisterView<TView, TViewModel>() where TView : View, new() where TViewModel : class
        {
            _views[typeof(TViewModel)] = typeof(TView);
            _ioc.RegisterType<TViewModel>(false);
        }

        /// <inheritdoc />
        public View GetView<TViewModel>(Action<TViewModel> setUp = null) where TViewModel : class
        {
            View view = GetAssociatedView(typeof(TViewModel));
            TViewModel viewModel = _ioc.Get<TViewModel>();
            setUp?.Invoke(viewModel);
            view.BindingContext = viewModel;
            return view;
        }

        /// <inheritdoc />
        public void RegisterComponent<TView, TModel>() where TView : View, new() where TModel : class
        {
            RegisterView<TView, TModel>();
        }

        /// <inheritdoc />
        public View GetComponent<TModel>() where TModel : class
        {
            return GetView<TModel>();
        }

        /// <inheritdoc />
        public View GetAssociatedView(Type viewModelType)
        {
            if (!_views.TryGetValue(viewModelType, out Type viewType))
            {
                throw new InvalidOperationException($"No view is registered for {viewModelType.Name}");
            }

            return (View)Activator.CreateInstance(viewType);
        }
    }
}
