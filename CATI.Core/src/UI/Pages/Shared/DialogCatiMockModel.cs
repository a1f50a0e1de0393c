using System.Collections.Generic;
using System.Windows.Input;
using GarmeRia.UI.PagesWithSubviews.ViewModels;

namespace CATI.Core.UI.Pages.Shared
{
    /// <summary>
    /// What the mock dialog shows: a header and the list of mock actions, with a close command.
    /// </summary>
    public class DialogCatiMockModel
    {
        /// <summary>The dialog's title.</summary>
        public string HeaderText { get; set; }

        /// <summary>The mock actions listed in the dialog.</summary>
        public IList<MockActionItem> ActionList { get; set; }

        /// <summary>Runs when the dialog is closed.</summary>
        public ICommand CloseCommand { get; set; }
    }
}
