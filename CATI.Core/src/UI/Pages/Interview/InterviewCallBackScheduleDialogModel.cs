/*
 * Backs a dialog for scheduling either a call back or an appointment. The Appointment flag picks
 * which translated title and HTML prompt the dialog shows. The other properties hold the call-back
 * data, the close and next commands and the earliest selectable date, and each raises change
 * notifications through SetProperty.
 */
using System;
using System.Windows.Input;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Package.Translator;

namespace CATI.Core.UI.Pages.Interview
{
    public class InterviewCallBackScheduleDialogModel : CatiViewModelBase
    {
        private bool _appointment;
		private CallBackDataModel _dataModel;
		private ICommand _closeCommand;
		private ICommand _nextCommand;
		private string _htmlMessage;
		/// <summary>
		/// Holds DateTime.MinValue until MinimumDate is assigned.
		/// </summary>
		private DateTime _minimumDate;

		public bool Appointment {
			get => _appointment;
			set {
				// A first assignment of false matches the field's default and so changes nothing;
				// the null check lets that first assignment through anyway.
				if (SetProperty(ref _appointment, value) || HtmlMessage == null)
				{
                    // Title has no backing field, so its watchers must be told here whenever
                    // Appointment is set.
                    NotifyWatchers(nameof(Title));
                    // HtmlMessage is set on a change, and on the first assignment, so the default
                    // (a call back) also gets its prompt.
                    if (_appointment)
					{
						HtmlMessage = Translate.GetTranslation("survey.appointment_when_html", "<b>When would be a good time for me to return?</b><br /><br />[OPERATOR: RECORD SELECTION]", null, false);
                    }
                    else
					{
						HtmlMessage = Translate.GetTranslation("survey.call_back_when_html", "<b>When would be a good time to call you back?</b><br /><br />[OPERATOR: RECORD SELECTION]", null, false);
                    }
                }
            }
        }
        public string Title => Appointment ? Translate.GetTranslation("survey.appointment_schedule", "Schedule Appointment", null, true) : Translate.GetTranslation("survey.call_back_schedule", "Schedule Call Back", null, true);
		public CallBackDataModel DataModel {
			get => _dataModel;
			set => SetProperty(ref _dataModel, value);
		}
		public ICommand CloseCommand {
			get => _closeCommand;
			set => SetProperty(ref _closeCommand, value);
		}
		public ICommand NextCommand {
			get => _nextCommand;
			set => SetProperty(ref _nextCommand, value);
		}
		public string HtmlMessage {
			get => _htmlMessage;
			set => SetProperty(ref _htmlMessage, value);
		}
		public DateTime MinimumDate {
			get => _minimumDate;
			set => SetProperty(ref _minimumDate, value);
		}
	}
}
