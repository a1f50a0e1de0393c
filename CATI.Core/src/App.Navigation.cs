/*
 * Maps each page controller to its Xamarin.Forms page and swaps the application's main page on the
 * UI thread, and carries out logout. LoadPage picks a page class by the controller's exact runtime
 * type and binds the controller as its BindingContext. It then marks the outgoing controller busy
 * while the base LoadPage(PageBase) builds the new main page, and assigns that page afterwards.
 * LoadLoginPage does the same for the login page and also calls OnShow. LogOut returns at once
 * while a background action clears service data in parallel; only when those clears succeed are
 * the credentials cleared and a fresh login page shown.
 */
using CATI.Core.Services;
using CATI.Core.UI.Pages.Billing;
using CATI.Core.UI.Pages.CaseLog;
using CATI.Core.UI.Pages.CallBack;
using CATI.Core.UI.Pages.EnumeratorStats;
using CATI.Core.UI.Pages.Interview;
using CATI.Core.UI.Pages.Login;
using CATI.Core.UI.Pages.Settings;
using CATI.Core.UI.Pages.Tasks;
using GarmeRia.Core;
using GarmeRia.UI.PagesWithSubviews;
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Pages;
using System.Collections.Generic;
using System;
using GarmeRia.Package.Survey.Services;
using System.Threading.Tasks;
using GarmeRia.Device.Extensions;
using Xamarin.Forms;

namespace CATI.Core
{
    public partial class CatiApp : ApplicationPaged
    {
        /// <summary>
        /// Shared static configuration, created from InterviewerAppService defaults;
        /// AppConsts.PortalEndpoint reads its CustomEndpoint, so changes here affect the privacy
        /// policy and NDA URLs.
        /// </summary>
        public static AppConfig Config = InterviewerAppService.CreateDefaultConfigValue();
        public static bool DebugWarningChecked = false;

        #region LoadPage

        /// <summary>
        /// All work is posted to the UI thread because it creates pages and assigns MainPage; the
        /// method returns before the page is shown.
        /// </summary>
        public override void LoadPage(PageBaseController controller)
        {
            ThreadHelper.RunOnUiThread(() =>
            {
                PageBase page = null;
                Type controllerType = controller.GetType();

                // Types are compared exactly, so a subclass of any controller listed here matches
                // nothing and falls through to the critical log.
                if (controllerType == typeof(TasksPageController))
                {
                    page = new TasksPage
                    {
                        BindingContext = controller,
                    };
                }
                else if (controllerType == typeof(InterviewPageController))
                {
                    page = new InterviewPage
                    {
                        BindingContext = controller,
                    };
                }
                else if (controllerType == typeof(CaseLogPageController))
                {
                    page = new CaseLogPage
                    {
                        BindingContext = controller,
                    };
                }
                else if (controllerType == typeof(CallsPageController))
                {
                    page = new CallBackPage
                    {
                        BindingContext = controller,
                    };
                }
                else if (controllerType == typeof(StatsPageController))
                {
                    page = new StatsPage
                    {
                        BindingContext = controller,
                    };
                }
                else if (controllerType == typeof(BillingPageController))
                {
                    page = new BillingPage
                    {
                        BindingContext = controller,
                    };
                }
                else if (controllerType == typeof(SettingsPageController))
                {
                    page = new SettingsPage
                    {
                        BindingContext = controller,
                    };
                }
                // An unmatched controller leaves the current MainPage in place.
                if (page != null)
                {
                    // The outgoing controller is taken from the current main page's
                    // BindingContext; it is null when that page is bound to something other than a
                    // PageBaseController, and then the busy toggling is skipped.
                    var oldController = MainPage.BindingContext as PageBaseController;

                    if (oldController != null)
                    {
                        oldController.IsBusy = true;
                    }
                    Page newMainPage = LoadPage(page);
                    if (oldController != null)
                    {
                        oldController.IsBusy = false;
                    }

                    // MainPage is assigned only after the old controller's busy flag is cleared.
                    MainPage = newMainPage;
                }
                else
                {
                    Log.Critical($"Unable to match controller type {controllerType} with PageBase");
                }
            });
        }
        #endregion LoadPage

        public void LoadLoginPage(LoginPageController controller)
        {
            ThreadHelper.RunOnUiThread(() =>
            {
                // Unlike LoadPage, this replaces the main page without marking the previous
                // controller busy.
                MainPage = LoadPage(new LoginPage
                {
                    BindingContext = controller,
                });

                // The base LoadPage may return a different Page than the one passed in, so OnShow
                // is called only when the result is itself a PageBase.
                if (MainPage is PageBase page)
                {
                    page.OnShow();
                }
            });
        }

        public bool LogOut()
        {
            /*
             * We're just going to call IAuth.ClearAllData in another thread
             * because DatabaseService.checkpoint can deadlock (openWrite and checkpoint),
             * and PostForms waits on the open until the db is done.
             *
             * Also soft crash if the data isn't cleared because opening the file could take awhile.
             * Upon next app open, the user will be logged out
             */
            _pageController.IsBusy = true;

            var auth = (GarmeRia.Package.Authentication.Authentication)Ioc.TryGet(typeof(GarmeRia.Package.Authentication.Authentication));

            // An async lambda stored as an Action, so Task.Run below only starts it; nothing
            // awaits its completion and LogOut returns true before any data is cleared.
            Action clearLogoutData = async () =>
            {
                // Shared flag set by the clearing tasks below; when it is set, credentials are
                // kept and the login page is not shown.
                bool failed = false;
                // The five clearing jobs run concurrently on the thread pool; each catches its own
                // exceptions, so WhenAll below does not throw because of them.
                List<Task> tasks = new List<Task>()
                {
                    Task.Run(() => {
                        try
                        {
                            EnumeratorService enumeratorService = (EnumeratorService)Ioc.TryGet(typeof(EnumeratorService));
                            enumeratorService?.ClearEnumeratorInfo();
                            enumeratorService?.ClearCachedBillingData();
                        }
                        catch (Exception ex)
                        {
                            // A failure here is only logged and does not set failed, so logout
                            // continues without the enumerator info being cleared.
                            Log.Critical("Error removing old enumerator info", ex);
                        }
                    }),
                    Task.Run(async () => {
                        try
                        {
                            var callbackService = (ReConnectService)Ioc.TryGet(typeof(ReConnectService));

                            // A service not registered in Ioc is skipped and counts as success.
                            if (callbackService != null)
                            {
                                await callbackService.ClearAllDataAsync();
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Critical("Error clearing out the callbackService", ex);
                            failed = true;
                        }
                    }),
                    Task.Run(async () => {
                        try
                        {
                            var surveyCacher = (SurveyCacher)Ioc.TryGet(typeof(SurveyCacher));

                            if (surveyCacher != null)
                            {
                                await surveyCacher.ClearAllDataAsync();
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Critical("Error clearing out the surveyCacher", ex);
                            failed = true;
                        }
                    }),
                    Task.Run(async () =>
                    {
                        try
                        {
                            await InterviewerPollManager.ClearAllDataAsync();
                        }
                        catch (Exception ex)
                        {
                            Log.Critical("Error clearing out CatiPollManager", ex);
                            failed = true;
                        }
                    }),
                    Task.Run(async () =>
                    {
                        try
                        {
                            var interviewerPollManager = (InterviewerAppService)Ioc.TryGet(typeof(InterviewerAppService));

                            if (interviewerPollManager != null)
                            {
                                await interviewerPollManager.ClearUserDataAsync();
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Critical("Error removing InterviewerAppService data", ex);
                            failed = true;
                        }
                    })
                };

                // All clears must finish before authentication data is touched.
                await Task.WhenAll(tasks);

                // On failure the user stays on the current page, still logged in, with the busy
                // state released.
                if (failed)
                {
                    Log.Critical("Error clearing data.");
                    if(_pageController != null)
                        _pageController.IsBusy = false;
                    return;
                }

                // Authentication data is cleared only after every clearing job that sets failed
                // has succeeded.
                auth.ClearAllData();

                // The page swap goes back to the UI thread because this code runs on a thread-pool
                // thread.
                ThreadHelper.RunOnUiThread(() =>
                {
                    _pageController.IsBusy = false;
                    // A new LoginPageController is created from Ioc instead of reusing an earlier
                    // one.
                    MainPage = LoadPage(new LoginPage
                    {
                        BindingContext = new LoginPageController(Ioc),
                    });
                });
            };

            Task.Run(clearLogoutData);
            return true;
        }
    }
}
