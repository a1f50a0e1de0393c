using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Shared
{
    /// <summary>
    /// The mock dialog: a DialogCatiBase bound to a DialogCatiMockModel, listing its actions.
    /// </summary>
    public class DialogCatiMock : DialogCatiBase
    {
        /// <summary>
        /// Binds the title, close command and list to the model.
        /// </summary>
        public DialogCatiMock()
        {
            SetBinding(TitleTextProperty, new Binding(nameof(DialogCatiMockModel.HeaderText)));
            SetBinding(CloseCommandProperty, new Binding(nameof(DialogCatiMockModel.CloseCommand)));
            var list = new ListView { HasUnevenRows = true, HeightRequest = 200 };
            list.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(DialogCatiMockModel.ActionList));
            Body = list;
        }
    }
}
