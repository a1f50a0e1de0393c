/*
 * Merges the progress of several calls made one after another into one stream for a wrapped
 * listener. The caller sets CallCount and, before each call, At to that call's index. Changing At
 * makes the next update add that call's total size and restart its transferred count. Bytes are
 * summed across calls, and the percent is scaled so each call fills an equal share.
 */
using System;

namespace GarmeRia.Network.Common.Services
{
    public class MultiCallProgressUpdater: IProgressUpdate 
    {
        private readonly IProgressUpdate _baseUpdate;

        int _at;

        private ProgressChangedStatus _myStatus;
        private long _myTransfered = 0;
        private long _lastTransfered = 0;
        private long _myTotalSize = 0; 

        public int At {
            get
            {
                return _at;
            }
            set
            {
                if (_at != value)
                {
                    _at = value;
                    _updateAtSpecificValues = true;

                }
            }
        }
        public int CallCount { get; set; }

        private bool _updateAtSpecificValues = true;

 
        public MultiCallProgressUpdater(IProgressUpdate baseUpdate) 
        {
            _baseUpdate = baseUpdate ?? throw new ArgumentNullException(nameof(baseUpdate));
        }

        public void UpdateProgressStatus(ProgressChangedStatus status, long totalSize, long transfered, double progressPercent)
        {
            // The status moves from None only once. Finish is passed on whether or not updates have
            // been reported already and At is the last call, CallCount minus one.
            if (_myStatus == ProgressChangedStatus.None && status == ProgressChangedStatus.Update)
            {
                _myStatus = ProgressChangedStatus.Update;
            }
            else if (status == ProgressChangedStatus.Finish && _myStatus != ProgressChangedStatus.Finish && At == CallCount - 1)
            {
                _myStatus = ProgressChangedStatus.Finish;
            }

            if (_updateAtSpecificValues)
            {
                _myTotalSize += totalSize;
                _lastTransfered = 0;
                
                _updateAtSpecificValues = false;
            }

            // transfered is cumulative within a call, so only the increase since the last report
            // is added. After At changes, _lastTransfered is 0, so the first report counts in
            // full.
            var chunk = transfered - _lastTransfered;
            _lastTransfered = transfered;

            _myTransfered += chunk;

            var totalCount = CallCount > 0 ? CallCount : 1;
            var at = (At < totalCount) ? At : totalCount - 1;
            var perCall = 1.0 / totalCount;

            // With CallCount 4, At 2 and progressPercent 0.5, percent is 0.25 * 2 + 0.25 * 0.5 =
            // 0.625. An At past the last call is clamped to it.
            var percent = perCall * at + (perCall * progressPercent);

            _baseUpdate.UpdateProgressStatus(_myStatus, _myTotalSize, _myTransfered, percent);
        }
    }
}
