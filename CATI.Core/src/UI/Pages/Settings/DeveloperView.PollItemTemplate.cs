using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Settings
{
    public partial class DeveloperView : Grid
    {
        /// <summary>
        /// Every read builds a new DataTemplate, and each item the template creates gets its own
        /// grid, label and tap recognizer.
        /// </summary>
        private DataTemplate PollItemTemplate => new DataTemplate(CreatePollItemView);

        private View CreatePollItemView()
        {
            var itemGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                ColumnSpacing = 5
            };
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var pollLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14
            };
            // "." binds the poll item itself, so the label shows that item converted to text.
            pollLabel.SetBinding(Label.TextProperty, new Binding("."));
            Grid.SetRow(pollLabel, 0);
            Grid.SetColumn(pollLabel, 0);
            itemGrid.Children.Add(pollLabel);

            // The background lookup starts from this DeveloperView, not from the item, and runs
            // each time an item view is created.
            var removeFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = 3f,
                Margin = new Thickness(3),
                Padding = new Thickness(3),
                BackgroundColor = (Color)FindResource("SecondaryGray")
            };
            Grid.SetRow(removeFrame, 0);
            Grid.SetColumn(removeFrame, 1);

            var removeTap = new TapGestureRecognizer();
            // The item's BindingContext is the poll, so the command is read from
            // DeveloperGridView's BindingContext instead.
            removeTap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.RemovePollCommand", source: DeveloperGridView));
            // The poll itself goes to the command as the parameter, so the command knows which
            // entry to remove.
            removeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            removeFrame.GestureRecognizers.Add(removeTap);

            removeFrame.Content = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 12,
                Text = "Remove"
            };
            itemGrid.Children.Add(removeFrame);

            return itemGrid;
        }

        private object FindResource(string key)
        {
            // The nearest ancestor's Resources win. The application dictionary is checked only
            // when no element in the chain has the key.
            for (Element element = this; element != null; element = element.Parent)
            {
                if (element is VisualElement visual && visual.Resources.TryGetValue(key, out var value))
                    return value;
            }
            return Application.Current.Resources[key];
        }
    }
}
