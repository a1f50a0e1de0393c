/*
 * Builds, in code, the visual tree for one case log list row: a ViewCell holding a white container
 * whose stack has a framed grid and a separator line below it. Inside the frame, a three-column
 * grid shows the created time and survey state on the left, the creation date and a "Status:" line
 * with the sync status in the middle, and an info icon on the right. Text and colors come from
 * bindings on each row's binding context. Fixed colors and the element that supplies the info tap
 * command are found by searching parentValues first and then the application.
 */
namespace CATI.Core.UI.View
{
    using CATI.Core.Resources.Fonts;
    using GarmeRia.Package.Translator;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;

    public partial class CaseLogHomeView : global::Xamarin.Forms.Grid
    {
        private sealed partial class CaseLogItemTemplate
        {
            /// <summary>
            /// Each call builds a new cell with its own controls, so no row shares a control with
            /// another. The return type is object, so callers must cast the result. FindResource
            /// and FindByName read parentValues while the tree is being built, so that field must
            /// already be set when this runs.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var viewCell = new ViewCell();
                // Gives the cell its own name scope. Nothing in this method registers a name in
                // it.
                NameScope.SetNameScope(viewCell, new NameScope());

                var container = new ContentView
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.Start
                };
                // This recognizer gets no command or handler here.
                container.GestureRecognizers.Add(new TapGestureRecognizer());

                var stack = new StackLayout
                {
                    Spacing = 0d,
                    Margin = new Thickness(0d),
                    Padding = new Thickness(0d)
                };

                var frame = new Frame
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(10d, 4d),
                    Padding = new Thickness(5d),
                    CornerRadius = 0f
                };

                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    ColumnSpacing = 6d
                };
                // Star, Auto, Star: the middle column takes its content width and the outer two
                // split what is left. For example, a width of 300, a middle width of 100 and two
                // 6-unit gaps leave 188, so each outer column gets 94.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Three auto rows. The left labels use rows 0 and 1, and the info icon spans all
                // three.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var labelTime = new Label
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    FontSize = 18d,
                    FontFamily = ProvideString(new SourceSansProBoldFontPath())
                };
                Grid.SetColumn(labelTime, 0);
                Grid.SetRow(labelTime, 0);
                labelTime.SetBinding(Label.TextColorProperty, new Binding("SurveyCreateDateColor"));
                // stringFormat is applied with String.Format, so a created time of 14:05:30 shows
                // as "14:05". labelDate binds the same property with a date-only format.
                labelTime.SetBinding(Label.TextProperty, new Binding("LocalSurveyCreatedDate", stringFormat: "{0:HH:mm}"));
                grid.Children.Add(labelTime);

                var labelSurvey = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 12d,
                    FontFamily = ProvideString(new SourceSansProFontPath())
                };
                Grid.SetColumn(labelSurvey, 0);
                Grid.SetRow(labelSurvey, 1);
                labelSurvey.SetBinding(Label.TextColorProperty, new Binding("SurveyStateColor"));
                labelSurvey.SetBinding(Label.TextProperty, new Binding("SurveyStateDisplay"));
                grid.Children.Add(labelSurvey);

                var syncGrid = new Grid
                {
                    RowSpacing = 2d,
                    Margin = new Thickness(0d, 6d, 0d, 0d),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetColumn(syncGrid, 1);
                Grid.SetRow(syncGrid, 0);
                // Placing syncGrid in the Auto column and spanning rows 0 and 1 makes its content
                // width set the middle column's width.
                Grid.SetRowSpan(syncGrid, 2);
                syncGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                syncGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                syncGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var labelDate = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 12d,
                    FontFamily = ProvideString(new SourceSansProFontPath()),
                    TextColor = (Color)FindResource("PrimaryGray")
                };
                Grid.SetRow(labelDate, 0);
                Grid.SetColumn(labelDate, 0);
                labelDate.SetBinding(Label.TextProperty, new Binding("LocalSurveyCreatedDate", stringFormat: "{0:yyyy/MM/dd}"));
                syncGrid.Children.Add(labelDate);

                var labelSyncStatus = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(labelSyncStatus, 1);
                Grid.SetColumn(labelSyncStatus, 0);

                // Two spans in one label let the caption keep a fixed gray while the value takes
                // its bound color.
                var formattedStatus = new FormattedString();

                var spanStatusCaption = new Span
                {
                    FontSize = 12d,
                    FontFamily = ProvideString(new SourceSansProFontPath()),
                    TextColor = (Color)FindResource("PrimaryGray"),
                    Text = ProvideString(new TranslateString { Key = "common.status", DefaultText = "Status:" })
                };
                formattedStatus.Spans.Add(spanStatusCaption);

                var spanStatusValue = new Span
                {
                    FontSize = 12d,
                    FontFamily = ProvideString(new SourceSansProFontPath())
                };
                spanStatusValue.SetBinding(Span.TextColorProperty, new Binding("SyncStatusColor"));
                spanStatusValue.SetBinding(Span.TextProperty, new Binding("SyncStatusText"));
                formattedStatus.Spans.Add(spanStatusValue);

                labelSyncStatus.FormattedText = formattedStatus;
                syncGrid.Children.Add(labelSyncStatus);
                grid.Children.Add(syncGrid);

                var labelInfo = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontFamily = ProvideString(new TelriVexUICommonFontPath()),
                    TextColor = (Color)FindResource("ExtraUnselectedButtonColor"),
                    Text = global::GarmeRia.UI.Common.Resources.Fonts.Font.InfoCircle
                };
                Grid.SetColumn(labelInfo, 2);
                Grid.SetRow(labelInfo, 0);
                Grid.SetRowSpan(labelInfo, 3);

                var infoTap = new TapGestureRecognizer();
                // The binding source is the element named "HomeViewCurrent" in a parent's name
                // scope, so the path reads that element's BindingContext rather than the row's.
                // That lookup runs once, at build time.
                infoTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CaseLogTappedCommand", source: FindByName("HomeViewCurrent")));
                // The path "." passes the row's own binding context item as the command parameter.
                infoTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                labelInfo.GestureRecognizers.Add(infoTap);
                grid.Children.Add(labelInfo);

                frame.Content = grid;
                // The frame goes in before the separator, so the separator line sits below each
                // row's card.
                stack.Children.Add(frame);

                var separator = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 1d,
                    Color = Color.LightGray,
                    Margin = new Thickness(10d, 3d, 10d, 3d)
                };
                stack.Children.Add(separator);

                container.Content = stack;
                viewCell.View = container;
                return viewCell;
            }

            /// <summary>
            /// ProvideValue gets a null service provider, so only extensions that don't need one
            /// can be used here. The result is cast to string, so the extension must return a
            /// string or null.
            /// </summary>
            private static string ProvideString(IMarkupExtension extension)
            {
                return (string)extension.ProvideValue(null);
            }

            private object FindResource(string key)
            {
                // Parents are checked in the order parentValues enumerates them, and the first one
                // whose dictionary has the key wins.
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        // Checking IsResourcesCreated first means a parent's Resources dictionary
                        // is read only once it exists.
                        if (parent is IResourcesProvider provider && provider.IsResourcesCreated
                            && provider.Resources.TryGetValue(key, out var value))
                        {
                            return value;
                        }
                    }
                }

                // Application resources are searched only after every parent has missed. With no
                // application, or no match there, the result is null.
                var application = Application.Current;
                if (application != null && ((IResourcesProvider)application).IsResourcesCreated
                    && application.Resources.TryGetValue(key, out var appValue))
                {
                    return appValue;
                }

                return null;
            }

            /// <summary>
            /// Returns the first non-null match from the parents' name scopes, in enumeration
            /// order. It returns null when parentValues is null or no scope knows the name.
            /// </summary>
            private object FindByName(string name)
            {
                if (parentValues == null)
                {
                    return null;
                }

                foreach (var parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        var scope = NameScope.GetNameScope(bindable);
                        // Parents with no name scope give a null scope here and are skipped by the
                        // null-conditional call.
                        var element = scope?.FindByName(name);
                        if (element != null)
                        {
                            return element;
                        }
                    }
                }

                return null;
            }
        }
    }
}
