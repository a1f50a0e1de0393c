/*
 * Observable record pairing an integer id and a key with an optional translation and an active
 * flag. Every setter goes through NotifyBase.SetProperty, so bound views can follow changes.
 */
using GarmeRia.UI.Common.ViewModels;

namespace CATI.Core.UI.Components
{
    public class KeyTranslation : NotifyBase
    {
        private int _id;
        private string _key;
        private string _translation;
        /// <summary>
        /// New items start active until IsActive is set to false.
        /// </summary>
        private bool _isActive = true;

        /// <summary>
        /// When no translation is passed, Translation stays null.
        /// </summary>
        public KeyTranslation(int id, string key, string translation = null)
        {
            _id = id;
            _key = key;
            _translation = translation;
        }

        public int Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public string Key
        {
            get => _key;
            set => SetProperty(ref _key, value);
        }

        public string Translation
        {
            get => _translation;
            set => SetProperty(ref _translation, value);
        }

        public bool IsActive
        {
            get => _isActive;
            set => SetProperty(ref _isActive, value);
        }
    }
}
