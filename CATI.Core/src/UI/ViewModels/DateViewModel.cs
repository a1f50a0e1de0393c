/*
 * One entry in the callback date list: the day at local midnight and its display text, both
 * raising change notifications.
 */
using GarmeRia.UI.Common.ViewModels;
using System;

namespace CATI.Core.UI.ViewModels
{
    public class DateViewModel : NotifyBase
    {
        private string _display;
        private DateTime _date;

        public string Display
        {
            get => _display;
            set => SetProperty(ref _display, value);
        }

        public DateTime Day
        {
            get => _date;
            set => SetProperty(ref _date, value);
        }
    }
}
