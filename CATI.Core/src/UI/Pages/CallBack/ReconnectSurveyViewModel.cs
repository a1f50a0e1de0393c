/*
 * Wraps one ReConnectRecord and its optional parsed ReContact for a list row, exposing read-only
 * values taken from them. Setting either object raises change notices for the values derived from
 * it, so bound rows refresh.
 */
using System;
using CATI.Core.Storage;
using GarmeRia.UI.Common.ViewModels;

namespace CATI.Core.UI.Pages.CallBack
{
	public class ReconnectSurveyViewModel : NotifyBase
	{
		#region Fields

		ReConnectRecord _cbr;
		GarmeRia.Quavivio.GpProcessor.Common.Client.ReContact _reContact;

		#endregion Fields

		#region Properties

		public ReConnectRecord ReConnectRecord
		{
			get => _cbr;
			set
			{
				if (SetProperty(ref _cbr, value))
				{
					NotifyWatchers(nameof(UserPollStateId));
					NotifyWatchers(nameof(VisitDateTimeLocal));
					NotifyWatchers(nameof(RecontactDateTimeLocal));
				}
			}
		}

		/// <summary>
		/// This and RecontactDateTimeLocal read ReConnectRecord without a null check, so
		/// ReConnectRecord must be set first.
		/// </summary>
		public string UserPollStateId => ReConnectRecord.UserPollStateId;

		public DateTime? RecontactDateTimeLocal => ReConnectRecord.RetryDateTimeLocal;

		/// <summary>
		/// Yields null when there is no record or no approached time.
		/// </summary>
		public DateTime? VisitDateTimeLocal => ReConnectRecord?.ApproachedDateTimeLocal.HasValue == true ? ReConnectRecord.ApproachedDateTimeLocal.Value : (DateTime?)null;

		public GarmeRia.Quavivio.GpProcessor.Common.Client.ReContact ReContact
		{
			get { return _reContact; }
			set
			{
				if (SetProperty(ref _reContact, value))
				{
					NotifyWatchers(nameof(Address));
				}
			}
		}

		/// <summary>
		/// Null when no ReContact was parsed.
		/// </summary>
		public string Address => ReContact?.Address;

		#endregion Properties
	}
}
