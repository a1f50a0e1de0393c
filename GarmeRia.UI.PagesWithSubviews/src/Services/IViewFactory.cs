using System;
using Xamarin.Forms;

namespace GarmeRia.UI.PagesWithSubviews.Services
{
    /// <summary>
    /// Pairs each view model with the view that shows it, and makes the pair on request.
    /// </summary>
    public interface IViewFactory
    {
        /// <summary>
        /// Registers the view that shows a view model; the view model is made by the container.
        /// </summary>
        void RegisterView<TView, TViewModel>() where TView : View, new() where TViewModel : class;

        /// <summary>
        /// Makes the view registered for a view model, bound to a new view model from the container;
        /// <paramref name="setUp"/> runs on the view model before it is bound.
        /// </summary>
        View GetView<TViewModel>(Action<TViewModel> setUp = null) where TViewModel : class;

        /// <summary>
        /// Registers a small reusable view (a component) for its model.
        /// </summary>
        void RegisterComponent<TView, TModel>() where TView : View, new() where TModel : class;

        /// <summary>
        /// Makes the component registered for a model, bound to a new model from the container.
        /// </summary>
        View GetComponent<TModel>() where TModel : class;

        /// <summary>
        /// Makes a new, unbound view of the kind registered for a view model type.
        /// </summary>
        View GetAssociatedView(Type viewModelType);
    }
}
