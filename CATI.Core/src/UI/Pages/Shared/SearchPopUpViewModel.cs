/*
 * Holds the bindable state of a search pop-up: its title and colors, search and placeholder text,
 * close and cancel commands, and a View placed as the list content. Every settable property stores
 * its value in a backing field through SetProperty, inherited from NotifyBase. Only the clear
 * command is built here, and it resets SearchText through that same setter.
 */
using GarmeRia.UI.Common.ViewModels;
using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Shared
{
    public class SearchPopUpViewModel : NotifyBase
    {
        private string _titleText;
        /// <summary>
        /// Header colors start as white text on gray until a caller assigns others.
        /// </summary>
        private Color _titleTextColor = Color.White;
        private Color _headerColor = Color.Gray;
        private string _searchText;
        private string _placeholderText;

        /// <summary>
        /// Close and cancel commands stay null until they are assigned from outside this class.
        /// </summary>
        private Command _closeIconCommand;
        private Command _cancelCommand;
        private View _listContent; 

        public Command ClearCommand { get; }
        public string TitleText
        {
            get => this._titleText;
            set => this.SetProperty(ref this._titleText, value);
        }
        public Color TitleTextColor
        {
            get => this._titleTextColor;
            set => this.SetProperty(ref this._titleTextColor, value);
        }
        public Color HeaderColor
        {
            get => this._headerColor;
            set => this.SetProperty(ref this._headerColor, value);
        }
        public string SearchText
        {
            get => this._searchText;
            set => this.SetProperty(ref this._searchText, value);
        }
        public string PlaceholderText
        {
            get => this._placeholderText;
            set => this.SetProperty(ref this._placeholderText, value);
        }
        public Command CloseIconCommand
        {
            get => this._closeIconCommand;
            set => this.SetProperty(ref this._closeIconCommand, value);
        }

        public Command CancelCommand
        {
            get => this._cancelCommand;
            set => this.SetProperty(ref this._cancelCommand, value);
        }

        public View ListContent
        {
            get => this._listContent;
            set => this.SetProperty(ref this._listContent, value);
        }

        public SearchPopUpViewModel()
        {
            ClearCommand = new Command(() => ClearAction());
        }

        private void ClearAction()
        {
            // default(string) is null, so the search text becomes null rather than empty.
            SearchText = default(string);
        }
    }
}
