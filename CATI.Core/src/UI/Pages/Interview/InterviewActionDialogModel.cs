/*
 * Holds the actions and visibility flags for an interview action dialog. Other code assigns each
 * command and flag, and the dialog reads them back. Every setter passes its backing field to the
 * base class's SetProperty, so this model runs no action itself. Each command stays null until
 * something assigns it.
 */
using System.Windows.Input;
using CATI.Core.UI.Pages.Shared;

namespace CATI.Core.UI.Pages.Interview;

public class InterviewActionDialogModel() : CatiViewModelBase
{
    private ICommand? _closeCommand;
    private ICommand? _noteCommand;

    /// <summary>
    /// Only three actions (change language, redial, debug) have a Show flag here. Close, note,
    /// disposition and send-logs have none.
    /// </summary>
    private ICommand? _languageCommand;
    private bool _showChangeLanguage;

    private ICommand? _dispositionCommand;

    private ICommand? _sendLogsCommand;

    private ICommand? _redialCommand;
    private bool _showRedial;

    private ICommand? _debugCommand;
    private bool _showDebug;

    public ICommand? CloseCommand
    {
        get => _closeCommand;
        set => SetProperty(ref _closeCommand, value);
    }

    public ICommand? NoteCommand
    {
        get => _noteCommand;
        set => SetProperty(ref _noteCommand, value);
    }

    /// <summary>
    /// The public name ChangeLanguageCommand differs from its backing field _languageCommand, so
    /// look for both names when searching.
    /// </summary>
    public ICommand? ChangeLanguageCommand
    {
        get => _languageCommand;
        set => SetProperty(ref _languageCommand, value);
    }

    public bool ShowChangeLanguage
    {
        get => _showChangeLanguage;
        set => SetProperty(ref _showChangeLanguage, value);
    }

    public ICommand? DispositionCommand
    {
        get => _dispositionCommand;
        set => SetProperty(ref _dispositionCommand, value);
    }

    public ICommand? SendLogsCommand
    {
        get => _sendLogsCommand;
        set => SetProperty(ref _sendLogsCommand, value);
    }

    public ICommand? RedialCommand
    {
        get => _redialCommand;
        set => SetProperty(ref _redialCommand, value);
    }

    public bool ShowRedial
    {
        get => _showRedial;
        set => SetProperty(ref _showRedial, value);
    }

    public ICommand? DebugCommand
    {
        get => _debugCommand;
        set => SetProperty(ref _debugCommand, value);
    }

    /// <summary>
    /// ShowDebug is independent of DebugCommand. Setting one does not change the other.
    /// </summary>
    public bool ShowDebug
    {
        get => _showDebug;
        set => SetProperty(ref _showDebug, value);
    }
}
