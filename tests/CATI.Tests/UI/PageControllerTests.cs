/*
 * Tests that a page bound to a controller shows the subviews the controller loads into its slots,
 * and that the page's lifecycle and back button reach the body view model. The controller is set
 * as the page's BindingContext, and the view models record their calls. The Shows helper reads
 * visibility straight from the page's Grid of ContentView slots. The tests never reach into the
 * controller's own slot state.
 */
using System.Collections.Generic;
using System.Linq;
using CATI.Tests.Support;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;
using GarmeRia.UI.PagesWithSubviews.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace CATI.Tests.UI
{
    /// <summary>
    /// A page shows what its controller loads into each slot; the view model of a loaded view gets
    /// the controller and the page, and the device's back button goes through the controller to the
    /// body's view model.
    /// </summary>
    public class PageControllerTests
    {
        public PageControllerTests()
        {
            // xUnit builds a new instance for each test, so this runs before each test creates any
            // page or view.
            TestPlatformServices.Init();
        }

        /// <summary>
        /// Records each show, hide and back call in the order the controller makes them;
        /// HandlesBack sets what the back call returns.
        /// </summary>
        private class BodyViewModel : ViewModelBase
        {
            public bool HandlesBack;
            public List<string> Calls = new List<string>();
            public override void OnShow() => Calls.Add("show");
            public override void OnHide() => Calls.Add("hide");
            public override bool OnBackButton()
            {
                Calls.Add("back");
                return HandlesBack;
            }
        }

        private static bool Shows(Page page, View view)
        {
            // True only when some ContentView slot in the page's Grid holds the view and is
            // visible; a page whose content is not a Grid fails the cast.
            return ((Grid)((ContentPage)page).Content).Children.OfType<ContentView>().Any(s => s.Content == view && s.IsVisible);
        }

        [Fact]
        public void LoadedSubviewIsShownAndBackGoesToBodyViewModel()
        {
            var controller = new HeaderBodyFooterPageController();
            var page = new HeaderBodyFooterPage { BindingContext = controller };
            ((IPageController)page).SendAppearing();
            var first = new BodyViewModel { HandlesBack = true };
            var firstView = new ContentView { BindingContext = first };

            controller.LoadBody(firstView);

            Assert.Same(firstView, controller.Body);
            Assert.True(Shows(page, firstView));
            Assert.Same(controller, first.PageController);
            Assert.Same(page, first.Page);
            // The first view model has HandlesBack set, so the page reports the back press as
            // handled.
            Assert.True(page.SendBackButtonPressed());

            var second = new BodyViewModel();
            controller.LoadBody(new ContentView { BindingContext = second });

            // The first view model sees show on its load, back from the press above, and hide when
            // the second body replaces it.
            Assert.Equal(new[] { "show", "back", "hide" }, first.Calls);
            // The second view model's HandlesBack is false, so the press reaches only the new body
            // and is reported as unhandled.
            Assert.False(page.SendBackButtonPressed());
            Assert.Equal(new[] { "show", "back" }, second.Calls);
        }

        [Fact]
        public void AlertAndLoadingOverlayShowOnlyWhileSet()
        {
            var controller = new BodyPageController();
            var page = new BodyPage { BindingContext = controller };
            var overlay = new ContentView();
            var dialog = new ContentView();
            controller.LoadSubview((int)PageViewType.LoadingOverlay, overlay);

            // Loading the overlay alone leaves its slot hidden; it shows once IsBusy is true.
            Assert.False(Shows(page, overlay));
            controller.IsBusy = true;
            Assert.True(Shows(page, overlay));

            page.ShowCustomAlert(dialog);
            Assert.True(page.HasAlert() && Shows(page, dialog));
            page.HideAlert();
            Assert.False(page.HasAlert());

            // A body-only controller has no header slot, so loading into that key throws.
            Assert.Throws<KeyNotFoundException>(() => controller.LoadSubview((int)PageViewType.Header, new ContentView()));
        }
    }
}
