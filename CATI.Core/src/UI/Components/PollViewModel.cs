/*
 * Bindable list item pairing a Poll with its id, name and a count, each setter announcing changes
 * through SetProperty.
 */
using GarmeRia.Package.Survey.Models;
using GarmeRia.UI.Common.ViewModels;

namespace CATI.Core.UI.Components
{
    public class PollViewModel : NotifyBase
    {
        private Poll _poll;
        private long _pollId;
        private string _pollName;
        /// <summary>
        /// Filled from ReConnectPollIdAndCount.Count when the callback list is built.
        /// </summary>
        private int _count;

        public Poll Poll
        {
            get => _poll;
            set => SetProperty(ref _poll, value);
        }

        public long PollId
        {
            get => _pollId;
            set => SetProperty(ref _pollId, value);
        }

        public string PollName
        {
            get => _pollName;
            set => SetProperty(ref _pollName, value);
        }

        public int Count
        {
            get => _count;
            set => SetProperty(ref _count, value);
        }
    }
}
