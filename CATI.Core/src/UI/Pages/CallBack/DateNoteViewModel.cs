/*
 * Holds one dated note for display, a local date-time and its text, and raises change
 * notifications through the base class's SetProperty, so bound views refresh whenever either value
 * is set.
 */
using System;

using GarmeRia.UI.Common.ViewModels;

namespace CATI.Core.UI.Pages.CallBack
{
    public class DateNoteViewModel : NotifyBase
    {
        #region Fields
        private DateTime _noteTimeLocal;
        private string _note;
        #endregion Fields

        #region Properties

        /// <summary>
        /// Expected to be in device local time already, because the note template formats it as it
        /// stands.
        /// </summary>
        public DateTime NoteTimeLocal
        {
            get
            {
                return this._noteTimeLocal;
            }
            set
            {
                SetProperty(ref this._noteTimeLocal, value);
            }
        }
        public string Note
        {
            get
            {
                return this._note;
            }
            set
            {
                SetProperty(ref this._note, value);
            }
        }

        #endregion Properties
    }
}
