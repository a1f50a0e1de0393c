/*
 * View-model state for a dialog that records a no-contact outcome or an appointment for an
 * interview. It holds the callback data, an address and a flag for whether one exists, a local
 * date, a note, a confirm and a close command, and an HTML instruction message. Each setter goes
 * through SetProperty, so bound views are told about changes. Title has no backing field and is
 * rebuilt from Appointment on each read.
 */
using System;
using System.Windows.Input;
using CATI.Core.UI.Components;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Core;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Extensions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Interview
{
    public class InterviewNoContactDialogModel : CatiViewModelBase
    {
        private CallBackDataModel _dataModel;
        private bool _appointment;

        private ICommand _confirmCommand;
        private ICommand _closeCommand;
        private string _instrtuctionMessageHtml;
        private string _address;
        
        private bool _addressPresent;
        private DateTime _localDate;
        private string _note;
        private bool _clicked;

        public CallBackDataModel DataModel
        {
            get { return _dataModel; }
            set { SetProperty(ref _dataModel, value); }
        }

        public bool Appointment
        {
            get { return _appointment; }
            set
            {
                // SetProperty returns true only when the value actually changed. Only then is
                // Title announced, because Title has no setter of its own and bound views would
                // otherwise keep showing the old heading.
                if (SetProperty(ref _appointment, value))
                {
                    NotifyWatchers(nameof(Title));
                }
            }
        }

        public string Title
        {
            // When Appointment is true, the title is the translation of the appointment-info key,
            // with "Appointment Info" as the fallback text. Otherwise it is the shared no-contact
            // survey state text.
            get { 
                if (Appointment)
                {
                    return Translate.GetTranslation("survey.appointment_info_title", "Appointment Info");
                }
                else
                {
                    return QuickTranslate.SurveyStateNoContact;
                }
            }
        }

        /// <summary>
        /// The commands are supplied through these setters and are not built in this class.
        /// </summary>
        public ICommand ConfirmCommand
        {
            get { return _confirmCommand; }
            set { SetProperty(ref _confirmCommand, value); }
        }

        public ICommand CloseCommand
        {
            get { return _closeCommand; }
            set { SetProperty(ref _closeCommand, value); }
        }

        public string InstructionMessageHtml
        {
            get { return _instrtuctionMessageHtml; }
            set { SetProperty(ref _instrtuctionMessageHtml, value); }
        }

        

        public string Address
        {
            get { return _address; }
            set { SetProperty(ref _address, value); }
        }

        public bool AddressPresent
        {
            get { return _addressPresent; }
            set { SetProperty(ref _addressPresent, value); }
        }

        public DateTime LocalDate
        {
            get { return _localDate; }
            set { SetProperty(ref _localDate, value); }
        }

        public string Note
        {
            get { return _note; }
            set { SetProperty(ref _note, value); }
        }

        public bool Clicked
        {
            get { return _clicked; }
            // Bindings and other assemblies can read this flag, but only code in this assembly can
            // change it.
            internal set { SetProperty(ref _clicked, value); }
        }
    }
}
