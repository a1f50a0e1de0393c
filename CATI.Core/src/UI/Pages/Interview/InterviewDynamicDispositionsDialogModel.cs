using CATI.Core;
using CATI.Core.UI.Pages.Shared;
using GarmeRia.Package.Translator;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using CATI.Core.UI.Components;
using System.Collections.Generic;
using System.Collections;


namespace CATI.Core.UI.Pages.Interview
{
	/// <summary>
	/// Holds the selection and note for the call-outcome dialog; the close, cancel and confirm
	/// commands are assigned from outside and never invoked here.
	/// </summary>
	public class InterviewDynamicDispositionsDialogModel : CatiViewModelBase
	{
		private ListOption _listOption;
		private string _note;
		/// <summary>
		/// Defaults to showing the note field and a list 200 units tall until a caller sets
		/// otherwise.
		/// </summary>
		private bool _showNotes = true;
		private double _listHeight = 200;
		private DataTemplate _itemTemplate;
		private IEnumerable _itemSource;
		private System.Windows.Input.ICommand _closeCommand;
		private System.Windows.Input.ICommand _cancelCommand;
		private System.Windows.Input.ICommand _confirmCommand;

		/// <summary>
		/// Whether a note is required before continuing is allowed
		/// </summary>
		public bool NoteRequired
		{
			get
			{
				// With nothing selected, no note is required, so the placeholder falls back to the
				// optional text.
				return SelectedOption?.CommentRequired ?? false;
			}
		}

		/// <summary>
		/// The placeholder text for the Note Entry field
		/// </summary>
		public String NotePlaceholderText
		{
			get
			{
				// The second argument is the text to use when no translation exists for the key.
				if (NoteRequired)
					return Translate.GetTranslation("callback.add_notes", "Please Add Notes");
				else
					return Translate.GetTranslation("survey.action_add_note_optional", "Add Note (Optional)");
			}
		}

		/// <summary>
		/// Whether the Continue action is currently enabled
		/// </summary>
		public bool ContinueActive
		{
			get
			{
				if (SelectedOption == null)
					return false;
				// IsNullOrEmpty counts a null note as missing, but a note of only spaces passes.
				if (NoteRequired && string.IsNullOrEmpty(Note))
					return false;
				return true;
			}
		}

		/// <summary>
		/// The option selected by the user
		/// </summary>
		public ListOption SelectedOption
		{
			get
			{
				return _listOption;
			}
			set
			{
				if (SetProperty(ref _listOption, value, "SelectedOption"))
				{
					// ContinueActive, NotePlaceholderText and NoteRequired are computed from
					// SelectedOption, so they must be re-announced here or bound views keep stale
					// values; nothing is raised when the same option is set again.
					NotifyWatchers("ContinueActive");
					NotifyWatchers("NotePlaceholderText");
					NotifyWatchers("NoteRequired");
				}
			}
		}

		/// <summary>
		/// The note entered by the user
		/// </summary>
		public string Note
		{
			get
			{
				return _note;
			}
			set
			{
				if (SetProperty(ref _note, value, "Note"))
				{
					// A required note only changes whether Continue is enabled, so ContinueActive
					// is the one dependent that needs re-announcing.
					NotifyWatchers("ContinueActive");
				}
			}
		}

		/// <summary>
		/// Whether the note field should be displayed for this enumerator
		/// </summary>
		public bool ShowNotes
		{
			get
			{
				return _showNotes;
			}
			set
			{
				SetProperty(ref _showNotes, value, "ShowNotes");
			}
		}

		public DataTemplate ItemTemplate
		{
			get
			{
				return _itemTemplate;
			}
			set
			{
				SetProperty(ref _itemTemplate, value, "ItemTemplate");
			}
		}

		public System.Collections.IEnumerable ItemSource
		{
			get
			{
				return _itemSource;
			}
			set
			{
				SetProperty(ref _itemSource, value, "ItemSource");
			}
		}

		/// <summary>
		/// Command to run when the dialog should be closed (should return one level up)
		/// </summary>
		public ICommand CloseCommand
		{
			get
			{
				return _closeCommand;
			}
			set
			{
				SetProperty(ref _closeCommand, value, "CloseCommand");
			}
		}

		/// <summary>
		/// Command to run when cancel button pressed
		/// </summary>
		public ICommand CancelCommand
		{
			get
			{
				return _cancelCommand;
			}
			set
			{
				SetProperty(ref _cancelCommand, value, "CancelCommand");
			}
		}

		/// <summary>
		/// Command to run when confirm button pressed
		/// </summary>
		public ICommand ConfirmCommand
		{
			get
			{
				return _confirmCommand;
			}
			set
			{
				SetProperty(ref _confirmCommand, value, "ConfirmCommand");
			}
		}

		/// <summary>
		/// The height to make the list of items to select from
		/// </summary>
		public double ListHeight
		{
			get
			{
				return _listHeight;
			}
			set
			{
				SetProperty(ref _listHeight, value, "ListHeight");
			}
		}

	}

}
