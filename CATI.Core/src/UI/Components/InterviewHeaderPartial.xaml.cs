/*
 * Makes a Grid-based header component run a bindable ICommand, with a bindable parameter, when its
 * TapArea element is tapped. The constructor creates a single TapGestureRecognizer and attaches it
 * to TapArea. The Command and CommandParameter change callbacks then copy each new value onto that
 * recognizer, so rebinding takes effect without rebuilding the gesture.
 */
using System.Windows.Input;
using CATI.Core.Resources.Fonts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Components
{
    public partial class InterviewHeaderPartial : Grid
    {
        private TapGestureRecognizer _tapGestureRecognizer;
        private ICommand _command;
        private object _commandParameter;

        public InterviewHeaderPartial()
        {
            InitializeComponent();

            // The recognizer starts with whatever the mirror fields hold at this point, and the
            // change callbacks overwrite its values later.
            _tapGestureRecognizer = new TapGestureRecognizer()
            {
                Command = _command,
                CommandParameter = _commandParameter,
            };

            TapArea.GestureRecognizers.Add(_tapGestureRecognizer);
        }

        #region Command

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create("Command", typeof(ICommand), typeof(InterviewHeaderPartial), null,
                BindingMode.OneWay, null, CommandChanged);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        private static void CommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (InterviewHeaderPartial)bindable;
            // Should only ever be a command, per binding spec above.
            control._command = (ICommand)newValue;

            // Guards the case where the callback runs before the constructor has created the
            // recognizer.
            if (control._tapGestureRecognizer != null)
            {
                // Command reads back through GetValue, which already holds newValue when this
                // callback runs.
                control._tapGestureRecognizer.Command = control.Command;
            }
        }
        #endregion

        #region CommandParameter

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create("CommandParameter", typeof(object), typeof(InterviewHeaderPartial), null,
                BindingMode.OneWay, null, CommandParameterChanged);

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        private static void CommandParameterChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (InterviewHeaderPartial)bindable;
            control._commandParameter = newValue;

            if (control._tapGestureRecognizer != null)
            {
                control._tapGestureRecognizer.CommandParameter = control.CommandParameter;
            }
        }
        #endregion
    }
}
