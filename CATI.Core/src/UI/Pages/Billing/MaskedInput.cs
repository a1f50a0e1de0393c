/*
 * Holds billing text input plus a masked flag, and derives an encoded text and a validity check
 * from them; each setter re-announces the derived properties that read its value.
 */
using GarmeRia.Core.Extensions;
using GarmeRia.UI.Common.ViewModels;

namespace CATI.Core.UI.Pages.Billing
{
    public class MaskedInput : NotifyBase
    {
        private string _text;
        private bool _isMasked;

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                if (SetProperty(ref _text, value))
                {
                    // Encoded and IsValid both read Text, so both are re-announced, but only when
                    // SetProperty reports a change.
                    NotifyWatchers(nameof(Encoded));
                    NotifyWatchers(nameof(IsValid));
                }
            }
        }

        public bool IsMasked
        {
            get
            {
                return _isMasked;
            }
            set
            {
                if (SetProperty(ref _isMasked, value))
                {
                    NotifyWatchers(nameof(IsValid));
                }
            }
        }

        public string Encoded
        {
            // Null Text yields null here instead of calling the extension.
            get { return Text?.HideAllButLast(3, 'x'); }
        }

        public bool IsValid
        {
            // Masked input counts as valid even when Text is null or empty.
            get { return IsMasked || !string.IsNullOrEmpty(Text); }
        }
    }
}
