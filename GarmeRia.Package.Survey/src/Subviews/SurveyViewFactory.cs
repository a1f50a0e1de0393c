using System;
using GarmeRia.Quavivio.GpProcessor.Common.Client;
using GarmeRia.UI.PagesWithSubviews.ViewModels;
using Xamarin.Forms;

namespace GarmeRia.Package.Survey.Subviews
{
    /// <summary>
    /// Builds the view of a survey question from the processor's outbound message: the question
    /// text, a button per answer option (or an entry and Next for a typed answer), and Previous.
    /// </summary>
    public class SurveyViewFactory
    {
        /// <summary>
        /// The view and its view model for <paramref name="message"/>. The caller gives the view
        /// model its answer receiver.
        /// </summary>
        public Tuple<View, ViewModelBase> GetView(QuavivioSurveyContext context, OutboundQuaviVioMessage message,
            string presetAnswer, double width, double height)
        {
            var viewModel = new SurveyQuestionViewModel(message, presetAnswer);
            var layout = new StackLayout { Padding = new Thickness(20), Spacing = 10 };
            layout.Children.Add(new Label { Text = viewModel.QuestionText, FontSize = 18 });
            if (viewModel.Answers.Count > 0)
            {
                foreach (var answer in viewModel.Answers)
                {
                    layout.Children.Add(new Button
                    {
                        Text = answer.Text,
                        Command = viewModel.AnswerCommand,
                        CommandParameter = answer.Category
                    });
                }
            }
            else
            {
                var entry = new Entry { Placeholder = "Answer" };
                entry.SetBinding(Entry.TextProperty, nameof(SurveyQuestionViewModel.AnswerText), BindingMode.TwoWay);
                layout.Children.Add(entry);
                layout.Children.Add(new Button { Text = "Next", Command = viewModel.NextCommand });
            }

            layout.Children.Add(new Button { Text = "Previous", Command = viewModel.PreviousCommand });
            View view = new ScrollView { Content = layout, BindingContext = viewModel };
            return Tuple.Create(view, (ViewModelBase)viewModel);
        }
    }
}
