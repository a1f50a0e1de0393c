/*
 * Turns disposition records into a selectable dialog and sends the chosen disposition to the
 * matching follow-up flow for the interview page. GetLegacyCatiDialog and GetLegacyCapiDialog
 * build fixed disposition lists. These lists, like survey-supplied ones, go through
 * GetDynamicDispositionsDialog, which filters them by language with GetDynamicDispositions and
 * binds the result to a dialog view model. Confirming a choice calls ChangeDisposition, which
 * writes the note and any demographic into SurveyContext.UserPollState, then opens a
 * language-problem, callback or address flow or closes the survey with the disposition key. The
 * address flows show a waiting dialog on the UI thread and wait for a location message off it,
 * then go back to the UI thread to open the nearest-address page or add the address to the running
 * survey.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Numerics;
using CATI.Core.Extensions;
using CATI.Core.Messages;
using CATI.Core.Models;
using CATI.Core.Resources.Fonts;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.Core.Extensions;
using GarmeRia.Core.Models;
using GarmeRia.Device.Extensions;
using GarmeRia.Device.Models;
using GarmeRia.Device.Services;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.Quavivio.GpProcessor.Common.Models;
using GarmeRia.Quavivio.GpProcessor.Impl;
using GarmeRia.Mobile.Web.Models;
using GarmeRia.Package.Survey.Extensions;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Survey.Subviews;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;
using Plugin.Permissions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using AlertExtensions = GarmeRia.UI.PagesWithSubviews.Pages.AlertExtensions;

namespace CATI.Core.UI.Pages.Interview
{
    public partial class InterviewPageController : CatiHeaderBodyFooterPageController, IWebEventsBridge, IScanData, IReceieveQuestionAnswer
    {
        /// <summary>
        /// Returns null when no disposition matches the language or when the created view's
        /// BindingContext is not the expected model, so callers must handle a null view. The same
        /// ListOption objects back the row buttons and the confirm command, so the selection a
        /// button tap sets is what ConfirmCommand later reads.
        /// </summary>
        private View GetDynamicDispositionsDialog(List<PollDisposition> dispositions)
        {
            var listOptions = GetDynamicDispositions(dispositions);
            // When nothing matches, even after the English fallback, a survey error naming the
            // loaded culture is logged and no dialog is built.
            if ((listOptions?.Count() ?? 0) == 0)
            {
                GarmeRia.Core.Log.SurveyError("This survey has a list of PollDispositions, but none of them match the loaded language "
                                                  + Translate.GetLoadedCulture() + " or en"
                                                  , SurveyContext?.Poll?.Id ?? 0, SurveyContext?.Poll?.Version ?? 0, null);
                return null;
            }
            // Each row is given 60 units and the total is held to at most 250: two options give
            // 120, while five would give 300 and are held at 250.
            var rowHeight = 60;
            var listHeight = (listOptions?.Count() ?? 0) * rowHeight;
            switch (listHeight)
            {
                case var x when x < 0:
                    listHeight = 0;
                    break;
                case var y when y > 250:
                    listHeight = 250;
                    break;
            }
            // The view factory creates the dialog and runs this callback to set up its view model.
            // The commands capture listOptions, so they see the IsSelected flags as the row
            // buttons leave them.
            var dialog = _viewFactory.GetView<InterviewDynamicDispositionsDialogModel>((vm) =>
            {
                vm.ConfirmCommand = new Command(() =>
                {
                    // The row handler keeps at most one option selected, so FirstOrDefault finds
                    // that single choice or null.
                    var selectedOption = listOptions.FirstOrDefault(d => d.IsSelected);
                    if(selectedOption != null)
                    {
                        IDictionary<string, string> newDemographics = null;
                        // A demographic is passed only when both name and value are non-empty;
                        // otherwise null is passed and ChangeDisposition leaves the demographics
                        // unchanged.
                        if (!string.IsNullOrEmpty(selectedOption.DemographicName) 
                            && !string.IsNullOrEmpty(selectedOption.DemographicValue))
                        {
                            newDemographics = new Dictionary<string, string>{
                                {selectedOption.DemographicName, selectedOption.DemographicValue}
                            };
                        }
                        // Passing true marks the choice as coming from the action button. Later,
                        // the address flows then open the nearest-address page instead of adding
                        // the address to the ongoing survey.
                        ChangeDisposition(selectedOption.Key, vm.Note, true, newDemographics);
                    }
                    else
                    {
                        // Confirming with nothing selected only logs; no alert is hidden, so the
                        // dialog stays up.
                        Log.Error("Empty selected ListOption on InterviewPage!");
                    }
                });
                vm.CloseCommand = new Command(() =>
                {
                    PageBase.HideAlert();
                });
                vm.CancelCommand = new Command(() =>
                {
                    PageBase.HideAlert();
                });
                vm.ItemSource = listOptions;
                vm.ListHeight = listHeight;
            });

            // The typed model is needed after creation so that the item template, which writes
            // SelectedOption, can be attached. Otherwise null is returned, as in the no-match
            // case.
            if (!(dialog.BindingContext is InterviewDynamicDispositionsDialogModel dialogViewModel))
            {
                Log.Critical("The BindingContext is not of a type InterviewDynamicDispositionsDialogModel. Something major has been changed");
                return null;
            }

            // Each row is a full-width button bound to the option's Translation, Color and
            // IsActive, so options that are not active are hidden. The background follows
            // ListOption.Color, and each option is given selected and unselected colours when it
            // is built.
            var template = new DataTemplate(() =>
            {
                var button = new Button()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5),
                    FontSize = 14,
                    FontFamily = SourceSansProBoldFontPath.GetFontPath(),
                    TextColor = AppResourceConstants.PrimaryWhite
                };
               
                button.SetBinding(Button.TextProperty, nameof(ListOption.Translation));
                button.SetBinding(VisualElement.BackgroundColorProperty, nameof(ListOption.Color));
                button.SetBinding(VisualElement.IsVisibleProperty, nameof(ListOption.IsActive));
                // A tap toggles the option. An unselected option first clears every other
                // selection and then becomes selected, while a selected option is deselected.
                // Tapping A then B leaves only B selected, and tapping B again leaves nothing
                // selected.
                button.Clicked += (sender, eventArgs) =>
                {
                    if (sender is Button btn)
                    {
                        if (btn.BindingContext is ListOption listOption)
                        {
                            Log.Info(listOption.Key + " disposition was selected");
                            if (!listOption.IsSelected)
                            {
                                var selected = listOptions.Where(op => op.IsSelected);
                                if (selected != null)
                                {
                                    foreach (var op in selected)
                                    {
                                        op.IsSelected = false;
                                    }
                                }
                                listOption.IsSelected = true;
                            }
                            else
                            {
                                listOption.IsSelected = false;
                            }

                            // After each toggle, SelectedOption is set to the single selected
                            // option, or to null when the tap deselected it.
                            dialogViewModel.SelectedOption = listOptions.FirstOrDefault(op => op.IsSelected);
                        }
                    }

                };
                // The button is wrapped in a ContentView inside a ViewCell because a list's
                // DataTemplate must produce a cell.
                var contentView = new ContentView()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.Transparent,
                    Content = button
                };
                var gesture = new TapGestureRecognizer();
                contentView.GestureRecognizers.Add(gesture);

                return new ViewCell() { View = contentView };
            });

            // The template is attached only here because its click handler writes to
            // dialogViewModel, which exists only after the view is created.
            dialogViewModel.ItemTemplate = template;

            return dialog;
        }

        /// <summary>
        /// Builds the fixed CATI set: Refusal, CallBack, CallDropped and LanguageProblem, each
        /// labelled from a translation with an English default. Every entry takes surveyContext's
        /// poll-state language. GetDynamicDispositions, however, filters against the page's
        /// SurveyContext language, so the entries appear when the two languages agree or when this
        /// language is en. surveyContext must have Poll and UserPollState set.
        /// </summary>
        public View GetLegacyCatiDialog(QuavivioSurveyContext surveyContext)
        {
            var availableDispositions = new List<PollDisposition>();
            // The PollState strings become the option keys that ChangeDisposition compares
            // against, so they must match its literals exactly.
            availableDispositions.Add(new PollDisposition
            {
                Id = 0,
                DispositionText = Translate.GetTranslation("survey.call_dispo_refusal", "Refusal"),
                PollId = surveyContext.Poll.Id,
                PollState = "Refusal",
                RequireComment = false,
                Language = surveyContext.UserPollState.Language,
                DemographicValue = null,
                DemographicName = null
            });
            availableDispositions.Add(new PollDisposition
            {
                Id = 1,
                DispositionText = Translate.GetTranslation("survey.call_dispo_call_back", "Call Back"),
                PollId = surveyContext.Poll.Id,
                PollState = "CallBack",
                RequireComment = false,
                Language = surveyContext.UserPollState.Language,
                DemographicValue = null,
                DemographicName = null
            });
            availableDispositions.Add(new PollDisposition
            {
                Id = 3,
                DispositionText = Translate.GetTranslation("survey.call_dispo_call_dropped", "Call Dropped"),
                PollId = surveyContext.Poll.Id,
                PollState = "CallDropped",
                RequireComment = false,
                Language = surveyContext.UserPollState.Language,
                DemographicValue = null,
                DemographicName = null
            });
            availableDispositions.Add(new PollDisposition
            {
                Id = 4,
                DispositionText = Translate.GetTranslation("survey.call_dispo_languageproblem", "Language Problem"),
                PollId = surveyContext.Poll.Id,
                PollState = "LanguageProblem",
                RequireComment = false,
                Language = surveyContext.UserPollState.Language,
                DemographicValue = null,
                DemographicName = null
            });
            return GetDynamicDispositionsDialog(availableDispositions);
        }

        /// <summary>
        /// Builds the CAPI set: Refusal, and a CallBack entry labelled as scheduling an
        /// appointment. In a CAPI survey that key makes ChangeDisposition check location services
        /// before opening the callback dialog.
        /// </summary>
        public View GetLegacyCapiDialog(QuavivioSurveyContext surveyContext)
        {
            var availableDispositions = new List<PollDisposition>();
            availableDispositions.Add(new PollDisposition
            {
                Id = 0,
                DispositionText = Translate.GetTranslation("survey.call_dispo_refusal", "Refusal"),
                PollId = surveyContext.Poll.Id,
                PollState = "Refusal",
                RequireComment = false,
                Language = surveyContext.UserPollState.Language,
                DemographicValue = null,
                DemographicName = null
            });
            availableDispositions.Add(new PollDisposition
            {
                Id = 1,
                DispositionText = Translate.GetTranslation("survey.appointment_schedule", "Schedule Appointment"),
                PollId = surveyContext.Poll.Id,
                PollState = "CallBack",
                RequireComment = false,
                Language = surveyContext.UserPollState.Language,
                DemographicValue = null,
                DemographicName = null
            });
            return GetDynamicDispositionsDialog(availableDispositions);
        }

        /// <summary>
        /// Keeps the dispositions in the respondent's poll language, or in the loaded UI culture
        /// when no poll language is set, and falls back to entries marked en when none match. For
        /// example, with language fr and entries in en and es, the en entries are shown; with
        /// entries only in es, the result is empty.
        /// </summary>
        List<ListOption> GetDynamicDispositions(List<PollDisposition> dispositions)
        {
            var pollLanguage = SurveyContext?.UserPollState?.Language ?? Translate.GetLoadedCulture();
            var pumpedDispositions = dispositions.Where(d => d.Language == pollLanguage);
            // The fallback replaces the first filter instead of adding to it, so the result never
            // mixes the poll language with en.
            if (pumpedDispositions == null || pumpedDispositions.Count() == 0)
            {
                // There may be no translations so these would be empty strings.  In that case, we use "en" as the language for the survey
                pumpedDispositions = dispositions.Where(d => d.Language == "en");
            }
            var retVal = new List<ListOption>();
            if(pumpedDispositions != null)
            {
                foreach (var disposition in pumpedDispositions)
                {
                    // Each option is keyed by PollState and labelled with DispositionText. It
                    // carries the demographic pair used on confirm and is given the selected and
                    // unselected button colours. RequireComment is copied across as
                    // CommentRequired.
                    retVal.Add(new ListOption((int)disposition.Id, disposition.PollState, disposition.DispositionText, disposition.DemographicName, disposition.DemographicValue, AppResourceConstants.ExtraSelectedButton, AppResourceConstants.ExtraUnselectedButton)
                    {
                        CommentRequired = disposition.RequireComment
                    });
                }
            }
            

            return retVal;
        }

        /// <summary>
        /// Close and cancel only hide the alert; notes entered in the dialog are sent only when the
        /// send command runs.
        /// </summary>
        void ActionsSendLogs()
        {
            Log.Info("ActionsSendLogs");
            var dialog = _viewFactory.GetView<InterviewSendLogsDialogModel>(vm =>
            {
                vm.CloseCommand = new Command(() =>
                {
                    PageBase.HideAlert();
                });
                vm.CancelCommand = new Command(() =>
                {
                    PageBase.HideAlert();
                });
                vm.SendLogsCommand = new Command(async () =>
                {
                    await SendLogsAsync(vm?.Notes);
                });
            });
            PageBase.ShowDialog(dialog);
        }

        void ActionsRedial()
        {
            Log.Info("ActionsAddNote");
            // PhoneNumber must be present even when ClientData holds a stored number, because this
            // check runs before the dialog opens.
            if(string.IsNullOrEmpty(PhoneNumber))
            {
                Log.Error("PhoneNumber can not be null and generate a callback number");
                PageBase.ShowUnexpectedError();
                return;
            }
            var dialog = _viewFactory.GetView<InterviewRedialDialogModel>(vm =>
            {
                vm.CloseCommand = new Command(() =>
                {
                    PageBase.HideAlert();
                });
                vm.RedialCommand = new Command(async () =>
                {

                    string dial = null;
                    // Prefers the number stored in ClientData under KEY_PHONE_NUMBER. The as-cast
                    // leaves dial null when the stored value is not a string, which leads into the
                    // rebuild below.
                    if(SurveyContext.UserPollState.ClientData?.ContainsKey(InterviewPageLoadConsts.KEY_PHONE_NUMBER) == true)
                    {
                        dial = SurveyContext.UserPollState.ClientData[InterviewPageLoadConsts.KEY_PHONE_NUMBER] as string;
                    }

                    // With no stored number, country info for CountryCode is fetched and used to
                    // build the full number from PhoneNumber. If no country info is found,
                    // PhoneNumber is used unchanged.
                    if (string.IsNullOrEmpty(dial))
                    {
                        Log.Error($"OBSOLETE CODE - ClientData[\"{InterviewPageLoadConsts.KEY_PHONE_NUMBER}\"] is null so we are running obsolete code to regenerate it.");
                        var countryInfo = await _interviewerAppService
                            .GetCountryCodeAsync(CountryCode);

                        if (countryInfo == null)
                        {
                            Log.Error("Unable to find match country code for " + CountryCode);
                        }
                        dial = countryInfo != null
                            ? PhoneNumber.BuildPhoneNumber(countryInfo)
                            : PhoneNumber;
                    }

                    // A plus is put in front in both cases, so a dial value of 254700000000
                    // becomes +254700000000.
                    dial = "+" + dial;

                    // With SkipNumberDialer set, the number is only shown in an info dialog: no
                    // call is placed, no dial event is logged and the redial dialog is not hidden
                    // here.
                    if(CatiApp.Config.SkipNumberDialer)
                    {
                        PageBase.ShowConfirmInfoDialog("","SkipNumberDialer is true and will not open the dialer. The number that would be dialed is " + dial, QuickTranslate.DialogOk);
                    } else
                    {
                        // The dial event is logged only after MakeCallAsync completes, and the
                        // alert is hidden after that.
                        await _deviceService.MakeCallAsync(dial);
                        _surveyEventLogger.AddDialEvent(dial);

                        PageBase.HideAlert();
                    }
                });
            });
            PageBase.ShowDialog(dialog);
        }

        void ActionsDebug()
        {
            Log.Info("ActionsDebug");
            var dialog = _viewFactory.GetView<InterviewDebugDialogModel>(vm =>
            {
                vm.CloseCommand = new Command(() =>
                {
                    PageBase.HideAlert();
                });
            });
            PageBase.ShowDialog(dialog);
        }

        /// <summary>
        /// Replaces any earlier note on the current response instead of appending to it, and needs
        /// CurrentUserResponse to exist.
        /// </summary>
        void NoteSave(string note)
        {
            Log.Info("NoteSave");
            SurveyContext.UserPollState.CurrentUserResponse.Notes = note;
            PageBase.HideAlert();
        }

        /// <summary>
        /// Routes a chosen disposition key. It first stores the note, replacing any earlier one,
        /// and merges any demographics; then it branches on the key and the survey type.
        /// LanguageProblem on CATI opens the language dialog. CallBack opens the callback dialog,
        /// on CAPI only once location is on. NoContactRevisit and NoContactEnded open the address
        /// flow on CAPI and the callback flow on CATI.
        /// </summary>
        private void ChangeDisposition(string disp, string note, bool fromActionButton, IDictionary<String, String> addDemographics = null, QuestionModel qm = null)
        {
            Log.Info("ChangeDisposition");
            // Without a current response there is nothing to record the disposition against, so an
            // error is shown and its callback returns the user to the task list.
            if (SurveyContext?.UserPollState?.CurrentUserResponse == null)
            {
                Log.Critical("It should not be possible to try to update the disposition BEFORE a survey has been officially started", new ArgumentNullException());
                PageBase.ShowUnexpectedError(null, () => { GoToTasks(); });
                return;
            }
            SurveyContext.UserPollState.CurrentUserResponse.Notes = note;

            if (addDemographics != null)
            {
                // A demographic that already exists under the same key is overwritten.
                foreach (var k in addDemographics.Keys)
                {
                    SurveyContext.UserPollState.UserPollStateDemographics[k] = addDemographics[k];
                }
            }

            if (disp == "LanguageProblem" && SurveyContext?.IsCati() == true)
            {
                ShowLanguageProblemDialog(fromActionButton);
                return;
            }

            if (disp == "CallBack" && SurveyContext?.IsCati() == true)
            {
                ShowCallBackDialog(fromActionButton);
                return;
            }

            if (disp == "CallBack" && SurveyContext?.IsCapi() == true)
            {
                // If location is off, the user is asked to turn it on and the disposition is not
                // applied, so it has to be chosen again afterwards.
                if (!_locationService.IsLocationEnabled)
                {
                    PageBase.RequestLocationServiceStart(_locationService);
                    return;
                }

                ShowCallBackDialog(fromActionButton);
                return;
            }

            if ((disp == "NoContactRevisit" || disp == "NoContactEnded") && SurveyContext?.IsCapi() == true) // need to check for locaiton services on and Accessibiilty service on.
            {
                // Only NoContactRevisit asks for an appointment; NoContactEnded runs the same
                // address flow without one.
                var appointment = disp == "NoContactRevisit";
                ShowPhysicalAddressInterface(fromActionButton, appointment);
                return;
            }
            if ((disp == "NoContactRevisit" || disp == "NoContactEnded") && SurveyContext?.IsCati() == true)
            {
                //This should not happen
                Log.SurveyProgrammingError($"This is a CATI survey using {disp}. This survey should be associated with a phone number associated with this. Using the CATI CallBack flow"
                                           , SurveyContext?.Poll?.Id ?? 0, SurveyContext?.Poll?.Version ?? 0, qm?.Id, qm?.Name);
                ShowCallBackDialog(fromActionButton);
                return;
            }

            // Reached by Refusal, CallDropped and any key not matched above, including CallBack
            // when the survey is neither CATI nor CAPI. The key goes to CloseSurvey unchanged.
            AlertExtensions.HideAlert(PageBase);
            CloseSurvey(disp);
        }

        /// <summary>
        /// Stamps the callback model with today's local midnight as its date and the current time
        /// of day as its time. At 14:35, for example, LocalDate is 00:00 of that day and LocalTime
        /// is 14:35.
        /// </summary>
        private void ShowPhysicalAddressInterface(bool fromActionButton, bool appointment)
        {
            var time = DateTime.Now;
            var dataModel = new CallBackDataModel
            {
                LocalDate = new DateTime(time.Year, time.Month, time.Day, 0, 0, 0, DateTimeKind.Local),
                LocalTime = time.TimeOfDay,
                FromActionButton = fromActionButton,
                PollId = SurveyContext.Poll.Id
            };
            ShowPhysicalAddressInterface(dataModel, appointment);
        }

        /// <summary>
        /// Needs accessibility permission first and location second; if either is missing, IsBusy
        /// is cleared and the user is prompted instead of continuing. A waiting dialog is then
        /// shown on the UI thread while a background thread waits for the location message for this
        /// poll.
        /// </summary>
        private void ShowPhysicalAddressInterface(CallBackDataModel dataModel, bool appointment)
        {
            if (!_accessibilityServicePermissions.HasAccessibilityPermissions())
            {
                IsBusy = false;
                PageBase.ShowAcceptDenyInfoDialog(
                    QuickTranslate.DialogError,
                    "The accessibility service is not running; it needs to be active to get credit for surveys",
                    QuickTranslate.Settings,
                    QuickTranslate.DialogClose,
                    () =>
                    {
                        _accessibilityServicePermissions.OpenAccessibilityPermissionsView();
                    });
                return;
            }

            if (!_locationService.IsLocationEnabled)
            {
                IsBusy = false;
                PageBase.RequestLocationServiceStart(_locationService);
                return;
            }

            ThreadHelper.RunOnUiThread(() =>
            {
                var dialog = _viewFactory.GetView<InterviewPageLocvoxDialogModel>(vm =>
                {
                    var translation = Translate.GetTranslation("locvox.waiting_for_locvox", "Waiting for LocVox");
                    vm.WaitingForLocVoxTranslation = translation;

                    vm.CancelCommand = new Command(() =>
                    {
                        PageBase.HideAlert();
                    });
                });
                PageBase.ShowDialog(dialog);
            });
            ThreadHelper.RunOffUiThread(() =>
            {
                var locVoxConnectionTimer = new Stopwatch();
                // The stopwatch goes into the wait call, and its elapsed milliseconds are logged
                // after the wait whatever the result.
                ILocVoxMessage result = AwaitLocVoxMessage(dataModel.PollId, locVoxConnectionTimer);
                _surveyEventLogger.AddLocVoxConnectionTimerDuration(locVoxConnectionTimer.ElapsedMilliseconds);

                // Only a LocVoxMessage result carries on; null or any other message type goes to
                // LocVoxConnectionTimeout.
                if (result != null && result is LocVoxMessage locVoxMessage)
                {
                    // The message's Bfl is turned into address info for this user and role. Any
                    // error text is passed to the nearest-address page, and the address info is
                    // logged either way.
                    var processBfl = new LocVoxClient()
                        .ReceiverMobileAddressInfo(locVoxMessage.Bfl, SurveyContext.Uid, SurveyContext.SurveyUserRoleId);
                    string errorMessage = null;
                    if (!string.IsNullOrEmpty(processBfl.ErrorMessage))
                    {
                        errorMessage = processBfl.ErrorMessage;
                    }
                    _surveyEventLogger.AddLocVoxMobileAddressInfo(processBfl.MobileAddressInfo);
                    

                    ThreadHelper.RunOnUiThread(() =>
                    {
                        _viewFactory.HideAlert();
                        // From the action button, the nearest-address page opens on its own.
                        // Otherwise the address is added to the running survey, and the callback
                        // below finishes the survey.
                        if (dataModel.FromActionButton)
                        {
                            GoToNearestAddressPage(processBfl, dataModel, errorMessage); // for when this is not in an ongoing survey
                        }
                        else
                        {
                            this.AddNearestAddress(processBfl, NextQuestion, () =>
                            {

                                AppendEventsToNote();
                                // The callback stores the address and creates EndOfPollSettings if
                                // it is missing. For an appointment, it replaces the
                                // contact-not-made modals with a single callback-scheduling entry
                                // and marks the appointment completed.
                                SurveyContext.MobileAddressInfo = processBfl.MobileAddressInfo;
                                if(SurveyContext.Poll.EndOfPollSettings == null)
                                {
                                    SurveyContext.Poll.EndOfPollSettings = new EndOfPollSettings();
                                }
                                if(appointment)
                                {
                                    SurveyContext.Poll.EndOfPollSettings.BlockDefault = true;
                                    // The scheduling entry defaults to 09:00 in the device's local
                                    // time zone with a callback period of 1. It shows the date as
                                    // M/d/yyyy and the time as h:mm tt, and includes the
                                    // respondent date.
                                    SurveyContext.Poll.EndOfPollSettings.ContactNotMadeModals =
                                        new List<ContactNotMadeModalInfo>
                                        {
                                            new ContactNotMadeModalInfo
                                            {
                                                Title = null,
                                                Info = null,
                                                ImageUrl = null,
                                                ScheduleNextSmsTitle = Translate.GetTranslation("survey.schedule_callback_title","Schedule a Callback"),
                                                ScheduleNextSmsInfo = Translate.GetTranslation("survey.schedule_callback_info","One more additional attempt will be made on a date and at a time you select"),
                                                ScheduleNextSmsDateFormat = "M/d/yyyy",
                                                ScheduleNextSmsTimeFormat = "h:mm tt",
                                                ScheduleNextSmsCallbackPeriod = 1,
                                                ScheduleNextSms = true,
                                                ScheduleNextSmsTime = "09:00",
                                                ScheduleNextSmsTimeZoneId = TimeZoneInfo.Local.Id,
                                                ScheduleNextSmsIncludeRespondentDate = true
                                            }
                                        };
                                    SurveyContext.Poll.EndOfPollSettings.AppointmentCompleted = true;
                                    SurveyContext.Poll.EndOfPollSettings.AppointmentCompletedSocketEvents = null;
                                }
                                _viewFactory.HideAlert();
                                // The response is marked completed before StopSurvey, for outcomes
                                // with and without an appointment.
                                SurveyContext.UserPollState.CurrentUserResponse.SetSurveyCompleted();
                                StopSurvey();

                            }, showCompleted: true);
                        }
                    });                }
                else
                {
                    LocVoxConnectionTimeout();
                }
            });
        }

        /// <summary>
        /// Lists the available languages plus an Other entry with id 1. Confirm does nothing until
        /// a language is selected; it then opens the confirmation step with the chosen language.
        /// </summary>
        private void ShowLanguageProblemDialog(bool fromActionButton)
        {
            Log.Info("ActionsChangeLanguage");
            var dialog = _viewFactory.GetView<InterviewLanguageProblemDialogModel>(vm =>
            {
                vm.OtherLanguage = string.Empty;
                vm.CloseCommand = new Command(() =>
                {
                    PageBase.HideAlert();
                });
                vm.CancelCommand = new Command(() =>
                {
                    PageBase.HideAlert();
                });
                vm.ConfirmCommand = new Command(keyTranslation =>
                {
                    if (vm.Selected != null)
                    {
                        var selectedLanguage = vm.GetSelectedLanguage();
                        var isOther = vm.IsOtherSelected;
                        LanguageProblemCallbackConfirmView(selectedLanguage, isOther);
                    }
                });

                var avaibleLanguages = GetAvailableLanguages();
                avaibleLanguages.Add(new ButtonView(1, "other", Translate.GetTranslation("common.other", "Other")));

                vm.Languages = avaibleLanguages;
            });
            PageBase.ShowDialog(dialog);
        }

        private void LanguageProblemCallbackConfirmView(string selectedLanguage, bool isOther)
        {
            // The data model starts empty; the dialog fills its Notes, which are then saved to the
            // current response on confirm.
            var dataModel = new CallBackDataModel();

            var dialog = _viewFactory.GetView<InterviewLanguageProblemCallBackConfirmDialogModel>(vm =>
            {
                vm.DataModel = dataModel;
                vm.CloseCommand = new Command(() =>
                {
                    PageBase.HideAlert();
                });
                vm.ConfirmCommand = new Command(() =>
                {
                    // The metadata map is created when absent, and the selected language is then
                    // stored under the LanguageProblem key, replacing any earlier value.
                    if (SurveyContext.UserPollState.Metadata == null)
                    {
                        SurveyContext.UserPollState.Metadata = new Dictionary<string, string>();
                    }
                    SurveyContext.UserPollState.Metadata["LanguageProblem"] = selectedLanguage;

                    SurveyContext.UserPollState.CurrentUserResponse.Notes = vm.DataModel.Notes;
                    CloseSurvey("LanguageProblem");
                    PageBase.HideAlert();
                });
            });

            // The dialog is shown by way of the UI thread.
            ThreadHelper.RunOnUiThread(() =>
            {
                PageBase.ShowDialog(dialog);
            });
        }

        /// <summary>
        /// Starts from a model holding today's date and the current time, then picks a path from
        /// the poll's callback settings. Only when resumePastMidnight is set does it go straight to
        /// time selection; missing settings or an unset flag lead to CallbackMidnightWarning.
        /// </summary>
        private void ShowCallBackDialog(bool fromActionButton)
        {
            var time = DateTime.Now;
            var dataModel = new CallBackDataModel
            {
                LocalDate = new DateTime(time.Year, time.Month, time.Day, 0, 0, 0, DateTimeKind.Local),
                LocalTime = time.TimeOfDay,
                FromActionButton = fromActionButton,
                PollId = SurveyContext.Poll.Id
            };

            var callBackSettings = SurveyContext.GetCallBackSettings();

            if (callBackSettings == null)
            {
                Log.Warning($"GetCallBackSettings returned null on pollId {SurveyContext.Poll.Id}-{SurveyContext.Poll.Version}");
                CallbackMidnightWarning(dataModel);
                return;
            }
            if (callBackSettings.resumePastMidnight)
            {
                ReConnectSelectTime(dataModel);
                return;
            }
            CallbackMidnightWarning(dataModel);
        }

        /// <summary>
        /// Hides the alert and, unless the flow started from the action button, steps back to the
        /// previous question.
        /// </summary>
        private void ClosePopupFlow(bool fromActionButton)
        {
            AlertExtensions.HideAlert(PageBase);
            if (!fromActionButton)
            {
                PreviousQuestion();
            }
        }

        /// <summary>
        /// Runs the same wait for a location message as the address flow, but it checks location
        /// only, not accessibility. It also waits against a fixed id from SurveyCompletedModel
        /// instead of the poll id, and it hides the waiting dialog before looking at the result.
        /// </summary>
        private void ScheduleAppointment(InterviewNoContactDialogModel vm, bool fromActionButton)
        {
            if (!_locationService.IsLocationEnabled)
            {
                PageBase.RequestLocationServiceStart(_locationService);
                return;
            }

            ThreadHelper.RunOnUiThread(() =>
            {
                var dialog = _viewFactory.GetView<InterviewPageLocvoxDialogModel>(dvm =>
                {
                    var translation = Translate.GetTranslation("locvox.waiting_for_locvox", "Waiting for LocVox");
                    dvm.WaitingForLocVoxTranslation = translation;

                    dvm.CancelCommand = new Command(() =>
                    {
                        PageBase.HideAlert();
                    });
                });
                PageBase.ShowDialog(dialog);
            });

            ThreadHelper.RunOffUiThread(() =>
            {
                var timerConnection = new Stopwatch();
                ILocVoxMessage result = AwaitLocVoxMessage(SurveyCompletedModel.GEOPOLL_ID, timerConnection);
                _surveyEventLogger.AddLocVoxConnectionTimerDuration(timerConnection.ElapsedMilliseconds);

                ThreadHelper.RunOnUiThread(() =>
                {
                    _viewFactory.HideAlert();
                    if (result != null && result is LocVoxMessage locVoxMessage)
                    {
                        var processBfl = new LocVoxClient()
                            .ReceiverMobileAddressInfo(locVoxMessage.Bfl, SurveyContext.Uid, SurveyContext.SurveyUserRoleId);
                        string errorMessage = null;
                        if (!string.IsNullOrEmpty(processBfl.ErrorMessage))
                        {
                            errorMessage = processBfl.ErrorMessage;
                        }
                        _surveyEventLogger.AddLocVoxMobileAddressInfo(processBfl.MobileAddressInfo);

                        // From the action button, the nearest-address page gets a model carrying
                        // the dialog note and poll id. Otherwise the address is added to the
                        // survey, and the callback saves the note and closes the survey as
                        // NoContactRevisit.
                        if (fromActionButton)
                        {
                            GoToNearestAddressPage(processBfl, new CallBackDataModel
                            {
                                Notes = vm.Note,
                                PollId = SurveyContext?.Poll?.Id
                            }, errorMessage);
                        }
                        else
                        {
                            this.AddNearestAddress(processBfl, NextQuestion, () =>
                                                                        {
                                                                            SurveyContext.UserPollState.CurrentUserResponse.Notes = vm.Note;
                                                                            CloseSurvey("NoContactRevisit");
                                                                        });
                        }
                    }
                    else
                    {
                        LocVoxConnectionTimeout();
                    }
                });
            });
        }

    }
}
