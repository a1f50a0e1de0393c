/*
 * Starts the app against the collection's server and waits for the login page. Then, on the
 * device, it reads the view factory's private map from view model to view type by reflection and
 * asks the factory for every registered view. Each failure is kept as "view name: message", and
 * the test passes only when more than 60 views are registered and none failed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CATI.Core;
using CATI.Tests.Support;
using GarmeRia.UI.PagesWithSubviews.Services;
using GarmeRia.UI.PagesWithSubviews.Views;
using Xunit;

namespace CATI.Tests.UI
{
    /// <summary>
    /// Every view that the start registers (AppLoad's and the survey package's) is made by the app's
    /// view factory from its XAML, on the device with the app's resources.
    /// </summary>
    [Collection(DeviceCollection.Name)]
    public class RegisteredViewsTests
    {
        private readonly ServerFixture _server;

        /// <summary>Uses the collection's server.</summary>
        public RegisteredViewsTests(ServerFixture server) => _server = server;

        [Fact]
        public void EveryRegisteredViewLoadsFromItsXaml()
        {
            using var host = new DeviceHost(_server);
            // Waiting for the login page lets the start make its view registrations before the map
            // is read.
            host.WaitFor("Register Now", TimeSpan.FromSeconds(60));

            var failures = host.Device.Run(() =>
            {
                var factory = ((CatiApp)Xamarin.Forms.Application.Current).Ioc.Get<IViewFactory>();
                // The keys are view model types and the values their view types.
                var views = (Dictionary<Type, Type>)typeof(ViewFactory).GetField("_views", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(factory);
                var failed = new List<string>();
                foreach (var viewModel in views.Keys)
                {
                    try
                    {
                        factory.GetAssociatedView(viewModel);
                    }
                    catch (Exception e)
                    {
                        // Uses the inner exception's message when there is one, so a wrapped error
                        // shows its cause.
                        failed.Add($"{views[viewModel].Name}: {(e.InnerException ?? e).Message}");
                    }
                }

                // Without this check, an empty map would pass, since zero registrations give zero
                // failures.
                Assert.True(views.Count > 60, $"only {views.Count} views registered");
                return failed;
            });

            Assert.Empty(failures);
        }
    }
}
