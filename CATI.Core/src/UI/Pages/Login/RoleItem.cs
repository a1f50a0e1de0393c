/*
 * Holds one selectable role entry, with its id, key, translated name, translated description and
 * selection state, and raises change notifications through NotifyBase's SetProperty whenever a
 * value is set.
 */
using GarmeRia.UI.Common.ViewModels;

namespace CATI.Core.UI.Pages.Login
{
    public class RoleItem : NotifyBase
    {
        int _id;
        string _key;
        string _keyTrans;
        string _descTrans;
        bool _isSelected;

        /// <summary>
        /// Values are assigned through the properties, so construction uses SetProperty just as
        /// later edits do, and selected defaults to false.
        /// </summary>
        public RoleItem(int id, string key, string keyTranslation, string descTranslation, bool selected = false)
        {
            Id = id;
            Key = key;
            KeyTranslation = keyTranslation;
            DescTrananslation = descTranslation;
            IsSelected = selected;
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

        public string KeyTranslation
        {
            get => _keyTrans;
            set => SetProperty(ref _keyTrans, value);
        }

        public string DescTrananslation
        {
            get => _descTrans;
            set => SetProperty(ref _descTrans, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

    }
}
