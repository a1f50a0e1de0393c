using System.Collections.Generic;
using System.Windows.Input;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.UI.PagesWithSubviews.ViewModels;
using Xamarin.Forms;

namespace GarmeRia.Package.Survey.Subviews
{
    /// <summary>
    /// One survey question on screen: a tapped answer option sends its category, a typed answer
    /// is sent with Next, and Previous asks for the question before.
    /// </summary>
    public class SurveyQuestionViewModel : ViewModelBase, ISendQuestionAnswer
    {
        private string _answerText;

        /// <summary>
        /// Shows <paramref name="message"/>; a typed question starts with
        /// <paramref name="presetAnswer"/> (the answer given before, when going back).
        /// </summary>
        public SurveyQuestionViewModel(OutboundQuaviVioMessage message, string presetAnswer)
        {
            QuestionText = message.Message?.Text;
            Answers = message.Answers ?? new List<Answer>();
            _answerText = presetAnswer;
            AnswerCommand = new Command<string>(category => AnswerReceiver?.ReceiveAnswer(category, null));
            NextCommand = new Command(() => AnswerReceiver?.ReceiveAnswer(AnswerText, null));
            PreviousCommand = new Command(() => AnswerReceiver?.ReceivePreviousRequest());
        }

        /// <inheritdoc />
        public IReceieveQuestionAnswer AnswerReceiver { get; set; }

        /// <summary>
        /// The question as asked.
        /// </summary>
        public string QuestionText { get; }

        /// <summary>
        /// The answer options; none for a typed answer.
        /// </summary>
        public IList<Answer> Answers { get; }

        /// <summary>
        /// The typed answer.
        /// </summary>
        public string AnswerText
        {
            get => _answerText;
            set => SetProperty(ref _answerText, value);
        }

        /// <summary>
        /// Sends the category given as parameter as the answer.
        /// </summary>
        public ICommand AnswerCommand { get; }

        /// <summary>
        /// Sends the typed answer.
        /// </summary>
        public ICommand NextCommand { get; }

        /// <summary>
        /// Goes back to the previous question.
        /// </summary>
        public ICommand PreviousCommand { get; }
    }
}
