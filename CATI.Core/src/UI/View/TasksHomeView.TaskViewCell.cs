/*
 * Builds in code the list cell template for tasks on the home view: a tappable bordered card
 * showing the task's name, estimated length and a colored sample-state badge. Labels and triggers
 * bind to properties of the cell's own binding context, while the tap command binds through the
 * element named HomeViewCurrent to that element's context. Colors come from GetResource, which
 * checks this grid's resources before the application's. SampleStateTrigger supplies the data
 * triggers that recolor the badge for each sample state, and BoldFontFamily supplies the bold
 * font.
 */
using System;
using CATI.Core.Resources.Fonts;
using GarmeRia.UI.Common.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View {
    public partial class TasksHomeView : Grid {

        /// <summary>
        /// Returns a new cell on each call. The nesting is ContentView, then border Frame, then
        /// AtLeastHeightView, then Grid. It is linked together bottom-up at the end, so the
        /// returned cell holds the finished tree.
        /// </summary>
        private ViewCell CreateTaskViewCell() {
            var viewCell = new ViewCell();

            var contentView = new ContentView {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start
            };

            var tapGesture = new TapGestureRecognizer();
            // The explicit source makes the path BindingContext.PollTappedCommand resolve on the
            // HomeViewCurrent element's context, not on the item shown by the cell.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.PollTappedCommand", source: this.FindByName<object>("HomeViewCurrent")));
            // The path "." passes the whole item bound to the cell as the command parameter.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            contentView.GestureRecognizers.Add(tapGesture);

            var borderFrame = new Frame {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(10d, 4d),
                Padding = new Thickness(10d),
                CornerRadius = 0f,
                BorderColor = GetResource<Color>("PrimaryGray")
            };

            var atLeastHeightView = new AtLeastHeightView {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0d),
                Margin = new Thickness(0d)
            };
            atLeastHeightView.SetValue(AtLeastHeightView.AtLeastProperty, 45d);

            var grid = new Grid {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                ColumnSpacing = 6d
            };
            // Two equal star columns and two auto rows. Row 0 holds the name, spanning both
            // columns. Row 1 holds the estimated length on the left and the state badge on the
            // right.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var nameLabel = new Label {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = 17d,
                FontFamily = BoldFontFamily(),
                TextColor = GetResource<Color>("PrimaryDarkBlue")
            };
            Grid.SetColumn(nameLabel, 0);
            Grid.SetColumnSpan(nameLabel, 2);
            Grid.SetRow(nameLabel, 0);
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            grid.Children.Add(nameLabel);

            var loiLabel = new Label {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14d,
                FontFamily = BoldFontFamily(),
                TextColor = GetResource<Color>("PrimaryBlack")
            };
            Grid.SetColumn(loiLabel, 0);
            Grid.SetRow(loiLabel, 1);
            loiLabel.SetBinding(Label.TextProperty, new Binding("EstimatedLoi"));
            grid.Children.Add(loiLabel);

            var stateFrame = new Frame {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0d),
                CornerRadius = 5f
            };
            Grid.SetColumn(stateFrame, 1);
            Grid.SetRow(stateFrame, 1);
            // Each trigger matches one SampleState value. ManualInput and Available both give a
            // transparent background, while NotAvailable and Depleted fill the badge. Any other
            // value keeps the Frame's default background.
            stateFrame.Triggers.Add(SampleStateTrigger(typeof(Frame), "ManualInput", VisualElement.BackgroundColorProperty, Color.Transparent));
            stateFrame.Triggers.Add(SampleStateTrigger(typeof(Frame), "Available", VisualElement.BackgroundColorProperty, Color.Transparent));
            stateFrame.Triggers.Add(SampleStateTrigger(typeof(Frame), "NotAvailable", VisualElement.BackgroundColorProperty, GetResource<Color>("SecondaryGray")));
            stateFrame.Triggers.Add(SampleStateTrigger(typeof(Frame), "Depleted", VisualElement.BackgroundColorProperty, GetResource<Color>("SecondaryOrange")));

            var stateLabel = new Label {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14d,
                FontFamily = BoldFontFamily(),
                TextColor = GetResource<Color>("PrimaryBlack")
            };
            Grid.SetColumn(stateLabel, 0);
            Grid.SetRow(stateLabel, 1);
            stateLabel.SetBinding(Label.TextProperty, new Binding("SampleStateText"));
            // The text color follows the badge fill: black on a transparent badge, white on the
            // gray or orange one.
            stateLabel.Triggers.Add(SampleStateTrigger(typeof(Label), "ManualInput", Label.TextColorProperty, GetResource<Color>("PrimaryBlack")));
            stateLabel.Triggers.Add(SampleStateTrigger(typeof(Label), "Available", Label.TextColorProperty, GetResource<Color>("PrimaryBlack")));
            stateLabel.Triggers.Add(SampleStateTrigger(typeof(Label), "NotAvailable", Label.TextColorProperty, GetResource<Color>("PrimaryWhite")));
            stateLabel.Triggers.Add(SampleStateTrigger(typeof(Label), "Depleted", Label.TextColorProperty, GetResource<Color>("PrimaryWhite")));

            stateFrame.Content = stateLabel;
            grid.Children.Add(stateFrame);
            atLeastHeightView.Children.Add(grid);
            borderFrame.Content = atLeastHeightView;
            contentView.Content = borderFrame;
            viewCell.View = contentView;
            return viewCell;
        }

        /// <summary>
        /// The setter applies while the cell's SampleState equals state, and it is undone once the
        /// value stops matching. Each call returns a separate trigger instance, so no trigger is
        /// shared between elements.
        /// </summary>
        private static DataTrigger SampleStateTrigger(Type targetType, string state, BindableProperty property, object value) {
            var trigger = new DataTrigger(targetType) {
                Binding = new Binding("SampleState"),
                Value = state
            };
            trigger.Setters.Add(new Setter { Property = property, Value = value });
            return trigger;
        }

        private static string BoldFontFamily() {
            // Invokes the markup extension directly with no service provider to get the font
            // string outside XAML. The cast fails if the extension returns a value that is not a
            // string.
            return (string)((IMarkupExtension)new SourceSansProBoldFontPath()).ProvideValue(null);
        }

        /// <summary>
        /// Checks this view's own dictionary first, so a local key overrides the application-wide
        /// one. For example, GetResource&lt;Color&gt;("PrimaryGray") falls through to
        /// Application.Current.Resources when the key is not local. A key found in neither
        /// dictionary makes the indexer throw, and a value of another type makes the cast throw.
        /// </summary>
        private T GetResource<T>(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }
    }
}
