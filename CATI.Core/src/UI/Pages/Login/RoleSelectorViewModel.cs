/*
 * Backs a role-picking screen: Roles holds the items shown, each tap sent through ItemTapped flips
 * that item's IsSelected flag, and DoneCommand is assigned from outside through SetProperty.
 */
using System.Collections.Generic;
using System.Windows.Input;
using GarmeRia.Core;
using GarmeRia.UI.Common.ViewModels;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Login
{
    public class RoleSelectorViewModel : NotifyBase
    {
        private ICommand _doneCommand;
        private IList<RoleItem> _roles;

        public RoleSelectorViewModel()
        {
            ItemTapped = new Command(o =>
            {
                ItemTappedAction(o);
            });
        }

        private void ItemTappedAction(object o)
        {
            RoleItem item = o as RoleItem;
            // A tap carrying anything other than a RoleItem, including null, is logged and
            // ignored.
            if (item == null)
            {
                Log.Error($"object {o?.GetType().Name} is not a type of RoleItem. Unable to set the value");
                return;
            }
            item.IsSelected = !item.IsSelected;
        }

        /// <summary>
        /// This has no default and stays null until a caller assigns it.
        /// </summary>
        public ICommand DoneCommand
        {
            get { return _doneCommand; }
            set { SetProperty(ref _doneCommand, value); }
        }

        public ICommand ItemTapped { get; }

        public IList<RoleItem> Roles
        {
            get { return _roles; }
            set { SetProperty(ref _roles, value); }
        }
    }
}
