/*
 * Builds the view tree for one poll card in code: a tappable ContentView wraps a bordered Frame, a
 * minimum-height container and a two-column grid. The grid shows the poll's name, its EstimatedLoi
 * text and a colored sample-state badge. LoadDataTemplate assembles this tree and returns it in a
 * ViewCell. The helpers below resolve named elements and resource values by walking parentValues,
 * so that array must be set before LoadDataTemplate runs, or the foreach loops throw. Colors and
 * the font are resolved once at build time, while text and badge state come from bindings on each
 * item's BindingContext.
 */
using System;
using CATI.Core.Resources.Fonts;
using GarmeRia.UI.Common.Components;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Tasks {
    public partial class TasksHomeView : Xamarin.Forms.Grid {
        private sealed partial class PollCardTemplate {
            /// <summary>
            /// Ancestors searched in array order by FindReference and FindResource, so an earlier
            /// entry shadows a later one that has the same name or key.
            /// </summary>
            internal object[] parentValues;
            internal TasksHomeView root;

            internal object LoadDataTemplate() {
                var tapGesture = new TapGestureRecognizer();
                // The element named "HomeViewCurrent" is the source, so PollTappedCommand is read
                // from that element's BindingContext rather than the card's item. If the name is
                // not found, the source is null and the binding falls back to the card's own
                // context.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.PollTappedCommand", source: FindReference("HomeViewCurrent")));
                // The path "." passes the whole bound item as the command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var container = new ContentView {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                };
                // The gesture sits on the outermost view, so a tap anywhere inside it, including
                // the card frame's margin, fires the command.
                container.GestureRecognizers.Add(tapGesture);

                var cardFrame = new Frame {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(10d, 4d),
                    Padding = new Thickness(10d),
                    CornerRadius = 0f,
                    BorderColor = (Color)FindResource("PrimaryGray"),
                };

                var heightView = new AtLeastHeightView {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    Padding = new Thickness(0d),
                    Margin = new Thickness(0d),
                };
                heightView.SetValue(AtLeastHeightView.AtLeastProperty, 45d);

                var contentGrid = new Grid {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    ColumnSpacing = 6d,
                };
                // Two equal star columns share the width left after ColumnSpacing; for example, a
                // 300-unit grid gives (300 − 6) / 2 = 147 units per column.
                contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // Row 0 holds the name, and row 1 holds the EstimatedLoi text beside the state
                // badge.
                contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var nameLabel = new Label {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    FontSize = 17d,
                    FontFamily = BoldFontFamily(),
                    TextColor = (Color)FindResource("PrimaryDarkBlue"),
                };
                Grid.SetColumn(nameLabel, 0);
                // Spanning both columns lets a long name use the full card width instead of half.
                Grid.SetColumnSpan(nameLabel, 2);
                Grid.SetRow(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                contentGrid.Children.Add(nameLabel);

                var loiLabel = new Label {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 14d,
                    FontFamily = BoldFontFamily(),
                    TextColor = (Color)FindResource("PrimaryBlack"),
                };
                Grid.SetColumn(loiLabel, 0);
                Grid.SetRow(loiLabel, 1);
                loiLabel.SetBinding(Label.TextProperty, new Binding("EstimatedLoi"));
                contentGrid.Children.Add(loiLabel);

                var stateFrame = new Frame {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0d),
                    CornerRadius = 5f,
                };
                Grid.SetColumn(stateFrame, 1);
                Grid.SetRow(stateFrame, 1);
                // These triggers compare the item's SampleState with these strings. A state
                // matching none of them leaves the frame at its default background.
                stateFrame.Triggers.Add(CreateSampleStateTrigger(typeof(Frame), "ManualInput", VisualElement.BackgroundColorProperty, Color.Transparent));
                stateFrame.Triggers.Add(CreateSampleStateTrigger(typeof(Frame), "Available", VisualElement.BackgroundColorProperty, Color.Transparent));
                // FindResource returns object, and the setter applies that value uncast, unlike
                // the explicit Color casts used for the direct properties above.
                stateFrame.Triggers.Add(CreateSampleStateTrigger(typeof(Frame), "NotAvailable", VisualElement.BackgroundColorProperty, FindResource("SecondaryGray")));
                stateFrame.Triggers.Add(CreateSampleStateTrigger(typeof(Frame), "Depleted", VisualElement.BackgroundColorProperty, FindResource("SecondaryOrange")));

                var stateLabel = new Label {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 14d,
                    FontFamily = BoldFontFamily(),
                    TextColor = (Color)FindResource("PrimaryBlack"),
                };
                Grid.SetColumn(stateLabel, 0);
                Grid.SetRow(stateLabel, 1);
                stateLabel.SetBinding(Label.TextProperty, new Binding("SampleStateText"));
                stateLabel.Triggers.Add(CreateSampleStateTrigger(typeof(Label), "ManualInput", Label.TextColorProperty, FindResource("PrimaryBlack")));
                stateLabel.Triggers.Add(CreateSampleStateTrigger(typeof(Label), "Available", Label.TextColorProperty, FindResource("PrimaryBlack")));
                stateLabel.Triggers.Add(CreateSampleStateTrigger(typeof(Label), "NotAvailable", Label.TextColorProperty, FindResource("PrimaryWhite")));
                stateLabel.Triggers.Add(CreateSampleStateTrigger(typeof(Label), "Depleted", Label.TextColorProperty, FindResource("PrimaryWhite")));

                // Nesting, from inner to outer: label in badge frame, badge in grid, grid in
                // height view, height view in card frame, card frame in the tappable container.
                stateFrame.Content = stateLabel;
                contentGrid.Children.Add(stateFrame);
                heightView.Children.Add(contentGrid);
                cardFrame.Content = heightView;
                container.Content = cardFrame;

                return new ViewCell { View = container };
            }

            /// <summary>
            /// Creates one DataTrigger for targetType. It applies a single setter while the item's
            /// SampleState equals sampleState, and the setter's effect is undone when the value
            /// stops matching.
            /// </summary>
            private static DataTrigger CreateSampleStateTrigger(Type targetType, string sampleState, BindableProperty property, object value) {
                var trigger = new DataTrigger(targetType) {
                    Binding = new Binding("SampleState"),
                    Value = sampleState,
                };
                trigger.Setters.Add(new Setter { Property = property, Value = value });
                return trigger;
            }

            private static string BoldFontFamily() {
                // ProvideValue is called with a null service provider, and its result is cast to
                // string, so a non-string result throws InvalidCastException here.
                return (string)((IMarkupExtension)new SourceSansProBoldFontPath()).ProvideValue(null);
            }

            private object FindReference(string name) {
                // Entries that are not BindableObjects, or that have no name scope, are skipped.
                // The first non-null match is returned.
                foreach (var parent in parentValues) {
                    if (parent is BindableObject bindable) {
                        var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                // Null here turns the binding at the top of LoadDataTemplate into a binding
                // against the card's own context.
                return null;
            }

            private object FindResource(string key) {
                foreach (var parent in parentValues) {
                    // The null check on Resources runs before TryGetValue, so an element without a
                    // dictionary is simply passed over.
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
                // This is the fallback when no ancestor holds the key. The ResourceDictionary
                // indexer throws KeyNotFoundException for a missing key, and the direct Color
                // casts above throw if the value is not a Color.
                return Application.Current.Resources[key];
            }
        }
    }
}
