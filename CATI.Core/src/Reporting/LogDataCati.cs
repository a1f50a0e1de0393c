/*
 * Log data that exposes the base Extra dictionary inside the assembly, so NLogCati can copy its
 * app-wide values into each event; GetMessage returns Msg unchanged.
 */
using GarmeRia.Core;
using GarmeRia.Core.Reporting;
using GarmeRia.Core.Services;
using GarmeRia.Quavivio.GpProcessor.Common.Models;
using GarmeRia.Package.Survey;
using NLog;
using System.Collections.Generic;
using Xamarin.Forms;

namespace CATI.Core.Reporting
{
    public class LogDataCati : LogData
    {
        
        internal Dictionary<string, object> ExtraData => Extra;

        public override string GetMessage()
        {
            return Msg;
        }
    }
}
