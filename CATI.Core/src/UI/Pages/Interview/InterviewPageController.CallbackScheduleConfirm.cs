/*
 * Shows the callback scheduling dialog, bound to a view model that carries the callback data and
 * two options. Scheduling hides the alert, marks the page busy and passes the data to
 * ScheduledCallback, while cancelling only hides the alert. The alert's confirm action has two
 * paths. When IsCapi returns true, it fills in the address from the last recontact and switches to
 * the physical address interface. Otherwise it shows this same dialog again for the same data
 * model.
 */
using GarmeRia.UI.PagesWithSubviews.Controllers;
using GarmeRia.UI.PagesWithSubviews.Pages;
using Xamarin.Forms;
using CATI.Core.UI.Components;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using CATI.Core.Messages;
using CATI.Core.Models;
using CATI.Core.Services;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.Device.Services;
using GarmeRia.DataTransfer.Services;
using CATI.Core.Extensions;
using GarmeRia.Device.Extensions;
using GarmeRia.Mobile.Web.Models;
using GarmeRia.Package.Survey.Models;
using GarmeRia.Package.Translator;
using Newtonsoft.Json;
using Xamarin.Forms.Extended;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Package.Survey.Extensions;
using GarmeRia.Quavivio.GpProcessor.Common.Models;
using GarmeRia.InversionOfControl.Common;
using GarmeRia.Package.Survey.Services;
using Xamarin.Forms.Internals;
using Log = GarmeRia.Core.Log;
using Plugin.Permissions.Abstractions;
using CATI.Core.UI.Pages.FinishedInterview;
using GarmeRia.Package.Authentication.Network;
using GarmeRia.Package.Survey.Network;
using DateTime = System.DateTime;


namespace CATI.Core.UI.Pages.Interview
{
    public partial class InterviewPageController
    {
        public async Task CallbackConfirmView(CallBackDataModel dataModel, string geoAddress)
        {
            var vm = new InterviewCallBackScheduleDialogModel
            {
                DataModel = dataModel,
                Options = new List<(string Text, Action Action)>
                {
                    (QuickTranslate.DialogSchedule, () =>
                    {
                        // The alert is closed before the page turns busy and scheduling starts, so
                        // the dialog is gone while ScheduledCallback runs.
                        AlertExtensions.HideAlert(PageBase);
                        IsBusy = true;
                        ScheduledCallback(dataModel);
                    }),
                    (QuickTranslate.DialogCancel, () =>
                    {
                        AlertExtensions.HideAlert(PageBase);
                    })
                }
            };

            // These are the alert's own OK and cancel texts and its title, which asks to confirm a
            // physical address; ConfirmCallback is the only action attached to it.
            var cb = new CustomAlertSettings
            {
                OkText = QuickTranslate.DialogOk,
                CancelText = QuickTranslate.DialogCancel,
                Title = QuickTranslate.LableSelectPhysicalAddressConfirm,
                ConfirmCallback = () =>
                {
                    // A null SurveyContext makes this comparison false, so the dialog is shown
                    // again instead of the address interface.
                    if (SurveyContext?.IsCapi() == true)
                    {
                        // An empty ReContacts list, or any null along the chain, sets the address
                        // to null.
                        vm.DataModel.Address = SurveyContext?.UserPollState?.ReContacts?.LastOrDefault()?.Address;
                        this.ShowPhysicalAddressInterface(vm.DataModel, true);
                        return;
                    }

                    // vm.DataModel is the same dataModel, so this reopens the dialog for the same
                    // callback.
                    CallbackConfirmView(vm.DataModel, (string)null);
                }
            };

            // The dialog's view is an InterviewScheduleCallbackDialog whose options come from vm.
            await this.PageBase.ShowCustomAlert(null, cb, new InterviewScheduleCallbackDialog { BindingContext = vm });
        }
    }
}
