using System;
using GarmeRia.InversionOfControl.AutoFac;
using GarmeRia.UI.PagesWithSubviews.ViewModels;
using GarmeRia.UI.PagesWithSubviews.Views;
using Xamarin.Forms;
using Xunit;

namespace CATI.Tests.UI
{
    /// <summary>
    /// Pages ask the <see cref="ViewFactory"/> for the view of a view model: they get the view
    /// registered for it, bound to a view model made by the container, and a plain error for a view
    /// model nobody registered.
    /// </summary>
    public class ViewFactoryTests
    {
        private class HomeView : ContentView { }
        private class HomeViewModel : ViewModelBase { public bool Refresh; }
        private class OtherViewModel : ViewModelBase { }

        [Fact]
        public void GivesRegisteredViewBoundToItsViewModelAndFailsForUnregistered()
        {
            var ioc = new InversionOfControlAutoFac();
            var factory = new ViewFactory(ioc);
            factory.RegisterView<HomeView, HomeViewModel>();
            ioc.Build();

            View view = factory.GetView<HomeViewModel>(vm => vm.Refresh = true);

            Assert.IsType<HomeView>(view);
            Assert.True(Assert.IsType<HomeViewModel>(view.BindingContext).Refresh);
            Assert.IsType<HomeView>(factory.GetAssociatedView(typeof(HomeViewModel)));
            Assert.Throws<InvalidOperationException>(() => factory.GetView<OtherViewModel>());
        }
    }
}
