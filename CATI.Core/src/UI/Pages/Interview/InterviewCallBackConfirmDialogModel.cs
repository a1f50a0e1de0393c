/*
 * Holds the state of a call-back or appointment confirmation dialog. The Appointment flag chooses
 * which translated title and HTML message are shown. The data model and the close and confirm
 * commands are assigned from outside through SetProperty. HtmlMessage is filled only when
 * Appointment is set, so it stays null until then, while Title already reads as the call-back
 * variant.
 */
using GarmeRia.Messaging.Common;
using GarmeRia.Package.Authentication;
using System.Windows.Input;
using CATI.Core.UI.Components;
using GarmeRia.Package.Translator;
using GarmeRia.Package.Survey;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.UI.PagesWithSubviews;
using GarmeRia.KeyValueStorage.Common;
using GarmeRia.InversionOfControl.Common;

namespace CATI.Core.UI.Pages.Interview
{
    public class InterviewCallBackConfirmDialogModel : CatiViewModelBase
    {
        /// <summary>
        /// Nullable so that the very first assignment counts as a change even when it is false;
        /// with a plain bool, setting false first would leave HtmlMessage null.
        /// </summary>
        private bool? _appointment;

        public bool Appointment
        {
            get
            {
                // An unset flag reads as false, which is the call-back case.
                if (!_appointment.HasValue)
                {
                    return false;
                }
                return _appointment.Value;
            }
            set
            {
                if (!_appointment.HasValue || _appointment.Value != value)
                {
                    _appointment = value;
                    NotifyWatchers(nameof(Appointment));
                    // Title has no setter and is computed from Appointment, so watchers are told
                    // about it here whenever Appointment changes.
                    NotifyWatchers(nameof(Title));
                    if (value)
                    {
                        // Both fallback texts end with the same operator instruction to enter call
                        // notes; only the opening sentence differs between appointment and call
                        // back.
                        HtmlMessage = Translate.GetTranslation("survey.appointment_confirmation_html", "Thank you, we will come back at the date and time you requested. Thank you again and have a great rest of your day!<br /><br />[OPERATOR: ENTER CALL NOTES BELOW, WHO YOU SPOKE TO AND WHAT THEY SAID]", null, false);
                    }
                    else
                    {
                        HtmlMessage = Translate.GetTranslation("survey.call_back_confirmation_html", "Thank you, we will call you back at the date and time you requested. Thank you again and have a great rest of your day!<br /><br />[OPERATOR: ENTER CALL NOTES BELOW, WHO YOU SPOKE TO AND WHAT THEY SAID]", null, false);
                    }
                }
            }
        }

        public string Title
        {
            get
            {
                // Reads the public property rather than the field, so an unset flag gives the
                // call-back title.
                if (Appointment)
                {
                    return Translate.GetTranslation("survey.appointment_confirmation_title", "Appointment Confirmation", null, true);
                }
                else
                {
                    return Translate.GetTranslation("survey.call_back_confirmation_title", "Call Back Confirmation", null, true);
                }
            }
        }

        public CallBackDataModel DataModel
        {
            get => _dataModel;
            set => SetProperty(ref _dataModel, value);
        }

        public ICommand CloseCommand
        {
            get => _closeCommand;
            set => SetProperty(ref _closeCommand, value);
        }

        public ICommand ConfirmCommand
        {
            get => _confirmCommand;
            set => SetProperty(ref _confirmCommand, value);
        }

        private CallBackDataModel _dataModel;
        private ICommand _closeCommand;
        private ICommand _confirmCommand;
        private string _htmlMessage;

        public string HtmlMessage
        {
            get
            {
                return _htmlMessage;
            }
            set
            {
                SetProperty(ref _htmlMessage, value);
            }
        }
    }
}
