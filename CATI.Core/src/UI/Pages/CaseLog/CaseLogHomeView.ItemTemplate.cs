/*
 * Builds the visual tree for one case-log list row: a ViewCell wrapping a white ContentView, whose
 * StackLayout holds a framed three-column grid followed by a thin separator line. LoadDataTemplate
 * creates each element, sets fixed layout values and binds text and colors to properties of the
 * row's item. It reaches the enclosing view through the reference name "HomeViewCurrent" to get
 * the tap command and the debug flag. Fonts, colors, converters, translated text and references
 * are all resolved through ProvideValue, which reads parentValues on every call, so that field
 * must be set before LoadDataTemplate runs.
 */
using System;
using System.Reflection;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;
using Xamarin.Forms.Internals;
using CATI.Core.Resources.Fonts;
using GarmeRia.Package.Translator;

namespace CATI.Core.UI.Pages.CaseLog {
	public partial class CaseLogHomeView : Grid {
		private sealed partial class CaseLogItemTemplate {
			/// <summary>
			/// Outer ancestors shared by every lookup in this template; ProvideValue appends them
			/// after each call's own chain and reads their Length, so the array must not be null.
			/// </summary>
			internal object[] parentValues;
			internal CaseLogHomeView root;

			/// <summary>
			/// Creates a new ViewCell on every call, so each row gets its own elements and name
			/// scope. Resources are resolved once while building; only the Binding objects follow
			/// later changes to the item.
			/// </summary>
			internal object LoadDataTemplate() {
				var viewCell = new ViewCell ();
				// The scope is attached to the cell and then passed to every ProvideValue call, so
				// name lookups for this row start from the same scope.
				var nameScope = new NameScope ();
				NameScope.SetNameScope (viewCell, nameScope);

				var contentView = new ContentView () {
					HorizontalOptions = LayoutOptions.Fill,
					BackgroundColor = Color.White,
					VerticalOptions = LayoutOptions.Start
				};

				var tapGestureRecognizer = new TapGestureRecognizer ();
				// The chain passed runs from the recognizer outward to the cell, and it is what
				// the reference lookup for "HomeViewCurrent" is given to search.
				var homeView = ProvideValue (new ReferenceExtension () { Name = "HomeViewCurrent" }, typeof (BindingExtension).GetRuntimeProperty (nameof (BindingExtension.Source)), nameScope, tapGestureRecognizer, contentView, viewCell);
				// The command path goes through the enclosing view's binding context, not the row
				// item, while the parameter binds to "." so the tapped item itself reaches
				// CaseLogTappedCommand.
				tapGestureRecognizer.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("BindingContext.CaseLogTappedCommand", source: homeView));
				tapGestureRecognizer.SetBinding (TapGestureRecognizer.CommandParameterProperty, new Binding ("."));
				contentView.GestureRecognizers.Add (tapGestureRecognizer);

				var stackLayout = new StackLayout () {
					Spacing = 0,
					Margin = new Thickness (0),
					Padding = new Thickness (0)
				};

				var frame = new Frame () {
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.Start,
					Margin = new Thickness (10, 4),
					Padding = new Thickness (5),
					CornerRadius = 0
				};

				var grid = new Grid () {
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.Start,
					ColumnSpacing = 6
				};
				// The star, auto, star columns let the middle status block size to its content,
				// while the two outer columns split the remaining width evenly: time and state on
				// the left, info icon on the right.
				grid.ColumnDefinitions.Add (new ColumnDefinition () { Width = GridLength.Star });
				grid.ColumnDefinitions.Add (new ColumnDefinition () { Width = GridLength.Auto });
				grid.ColumnDefinitions.Add (new ColumnDefinition () { Width = GridLength.Star });
				// Three auto rows: time in row 0, survey state in row 1, and the debug line in row
				// 2.
				grid.RowDefinitions.Add (new RowDefinition () { Height = GridLength.Auto });
				grid.RowDefinitions.Add (new RowDefinition () { Height = GridLength.Auto });
				grid.RowDefinitions.Add (new RowDefinition () { Height = GridLength.Auto });

				// Looked up once and reused as the target property each time a converter is
				// resolved for a Binding.
				var converterProperty = typeof (BindingExtension).GetRuntimeProperty (nameof (BindingExtension.Converter));

				var createdTimeLabel = new Label () {
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.Start,
					HorizontalTextAlignment = TextAlignment.Start,
					VerticalTextAlignment = TextAlignment.Start,
					FontSize = 18
				};
				Grid.SetColumn (createdTimeLabel, 0);
				Grid.SetRow (createdTimeLabel, 0);
				createdTimeLabel.FontFamily = (string)ProvideValue (new SourceSansProBoldFontPath (), Label.FontFamilyProperty, nameScope, createdTimeLabel, grid, frame, stackLayout, contentView, viewCell);
				// The time color comes from the item, unlike the status-column labels, which use a
				// fixed gray resource.
				createdTimeLabel.SetBinding (Label.TextColorProperty, new Binding ("SurveyCreateDateColor"));
				// The same FormatAsLocalString converter serves both date labels. Only the format
				// parameter differs: "HH:mm" here, "yyyy/MM/dd" for the date in the status column.
				// Both labels bind LocalSurveyCreatedDate.
				var timeConverter = (IValueConverter)ProvideValue (new StaticResourceExtension () { Key = "FormatAsLocalString" }, converterProperty, nameScope, createdTimeLabel, grid, frame, stackLayout, contentView, viewCell);
				createdTimeLabel.SetBinding (Label.TextProperty, new Binding ("LocalSurveyCreatedDate", converter: timeConverter, converterParameter: "HH:mm"));
				grid.Children.Add (createdTimeLabel);

				var surveyStateLabel = new Label () {
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Center,
					FontSize = 12
				};
				Grid.SetColumn (surveyStateLabel, 0);
				Grid.SetRow (surveyStateLabel, 1);
				surveyStateLabel.FontFamily = (string)ProvideValue (new SourceSansProFontPath (), Label.FontFamilyProperty, nameScope, surveyStateLabel, grid, frame, stackLayout, contentView, viewCell);
				surveyStateLabel.SetBinding (Label.TextColorProperty, new Binding ("SurveyStateColor"));
				surveyStateLabel.SetBinding (Label.TextProperty, new Binding ("SurveyStateDisplay"));
				grid.Children.Add (surveyStateLabel);

				var statusGrid = new Grid () {
					RowSpacing = 2,
					Margin = new Thickness (0, 6, 0, 0),
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Start
				};
				// Spanning rows 0 and 1 of the middle column places the date and sync status
				// beside both the time and state labels.
				Grid.SetColumn (statusGrid, 1);
				Grid.SetRow (statusGrid, 0);
				Grid.SetRowSpan (statusGrid, 2);
				statusGrid.ColumnDefinitions.Add (new ColumnDefinition () { Width = GridLength.Auto });
				statusGrid.RowDefinitions.Add (new RowDefinition () { Height = GridLength.Auto });
				statusGrid.RowDefinitions.Add (new RowDefinition () { Height = GridLength.Auto });

				var createdDateLabel = new Label () {
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Center,
					FontSize = 12
				};
				Grid.SetRow (createdDateLabel, 0);
				Grid.SetColumn (createdDateLabel, 0);
				// The chain is one level deeper here because this label sits inside statusGrid,
				// which sits inside grid.
				createdDateLabel.FontFamily = (string)ProvideValue (new SourceSansProFontPath (), Label.FontFamilyProperty, nameScope, createdDateLabel, statusGrid, grid, frame, stackLayout, contentView, viewCell);
				// PrimaryGray is resolved once as a static resource, so this color is the same for
				// every item.
				createdDateLabel.TextColor = (Color)ProvideValue (new StaticResourceExtension () { Key = "PrimaryGray" }, Label.TextColorProperty, nameScope, createdDateLabel, statusGrid, grid, frame, stackLayout, contentView, viewCell);
				var dateConverter = (IValueConverter)ProvideValue (new StaticResourceExtension () { Key = "FormatAsLocalString" }, converterProperty, nameScope, createdDateLabel, statusGrid, grid, frame, stackLayout, contentView, viewCell);
				createdDateLabel.SetBinding (Label.TextProperty, new Binding ("LocalSurveyCreatedDate", converter: dateConverter, converterParameter: "yyyy/MM/dd"));
				statusGrid.Children.Add (createdDateLabel);

				var syncStatusLabel = new Label () {
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Center
				};
				Grid.SetRow (syncStatusLabel, 1);
				Grid.SetColumn (syncStatusLabel, 0);
				// The label text is built from two spans: a translated caption in fixed gray, then
				// the item's SyncStatusText in the color bound to SyncStatusColor.
				var syncStatusText = new FormattedString ();

				var statusCaptionSpan = new Span () { FontSize = 12 };
				// The spans' chains already list syncStatusText and syncStatusLabel even though
				// the label receives the text only further down.
				statusCaptionSpan.FontFamily = (string)ProvideValue (new SourceSansProFontPath (), Span.FontFamilyProperty, nameScope, statusCaptionSpan, syncStatusText, syncStatusLabel, statusGrid, grid, frame, stackLayout, contentView, viewCell);
				statusCaptionSpan.TextColor = (Color)ProvideValue (new StaticResourceExtension () { Key = "PrimaryGray" }, Span.TextColorProperty, nameScope, statusCaptionSpan, syncStatusText, syncStatusLabel, statusGrid, grid, frame, stackLayout, contentView, viewCell);
				statusCaptionSpan.Text = (string)ProvideValue (new TranslateString () { Key = "common.status", DefaultText = "Status:" }, Span.TextProperty, nameScope, statusCaptionSpan, syncStatusText, syncStatusLabel, statusGrid, grid, frame, stackLayout, contentView, viewCell);
				syncStatusText.Spans.Add (statusCaptionSpan);

				var statusValueSpan = new Span () { FontSize = 12 };
				statusValueSpan.FontFamily = (string)ProvideValue (new SourceSansProFontPath (), Span.FontFamilyProperty, nameScope, statusValueSpan, syncStatusText, syncStatusLabel, statusGrid, grid, frame, stackLayout, contentView, viewCell);
				statusValueSpan.SetBinding (Span.TextColorProperty, new Binding ("SyncStatusColor"));
				statusValueSpan.SetBinding (Span.TextProperty, new Binding ("SyncStatusText"));
				syncStatusText.Spans.Add (statusValueSpan);

				// Assigned after both spans are added, so the label receives the complete text at
				// once.
				syncStatusLabel.FormattedText = syncStatusText;
				statusGrid.Children.Add (syncStatusLabel);
				grid.Children.Add (statusGrid);

				var debugLabel = new Label ();
				// Resolved by the same "HomeViewCurrent" name as the tap command, so the label
				// shows only while the enclosing view's binding context has IsDebug true.
				var debugSource = ProvideValue (new ReferenceExtension () { Name = "HomeViewCurrent" }, typeof (BindingExtension).GetRuntimeProperty (nameof (BindingExtension.Source)), nameScope, debugLabel, grid, frame, stackLayout, contentView, viewCell);
				debugLabel.SetBinding (VisualElement.IsVisibleProperty, new Binding ("BindingContext.IsDebug", source: debugSource));
				Grid.SetColumn (debugLabel, 0);
				// Spanning all three columns of row 2 gives the UserPollStateId text the full row
				// width.
				Grid.SetColumnSpan (debugLabel, 3);
				Grid.SetRow (debugLabel, 2);
				debugLabel.HorizontalOptions = LayoutOptions.Fill;
				debugLabel.VerticalOptions = LayoutOptions.Start;
				debugLabel.FontSize = 12;
				debugLabel.TextColor = (Color)ProvideValue (new StaticResourceExtension () { Key = "PrimaryGray" }, Label.TextColorProperty, nameScope, debugLabel, grid, frame, stackLayout, contentView, viewCell);
				debugLabel.SetBinding (Label.TextProperty, new Binding ("UserPollStateId"));
				grid.Children.Add (debugLabel);

				var infoLabel = new Label () {
					HorizontalOptions = LayoutOptions.EndAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center
				};
				Grid.SetColumn (infoLabel, 2);
				Grid.SetRow (infoLabel, 0);
				// Covering all three rows of the right column, with EndAndExpand and
				// CenterAndExpand, keeps the glyph at the right edge and centered vertically.
				Grid.SetRowSpan (infoLabel, 3);
				infoLabel.FontFamily = (string)ProvideValue (new TelriVexUICommonFontPath (), Label.FontFamilyProperty, nameScope, infoLabel, grid, frame, stackLayout, contentView, viewCell);
				infoLabel.TextColor = (Color)ProvideValue (new StaticResourceExtension () { Key = "ExtraUnselectedButtonColor" }, Label.TextColorProperty, nameScope, infoLabel, grid, frame, stackLayout, contentView, viewCell);
				// The text is a fixed glyph constant rather than a binding, drawn with the icon
				// font set two lines above.
				infoLabel.Text = global::GarmeRia.UI.Common.Resources.Fonts.Font.InfoCircle;
				grid.Children.Add (infoLabel);

				// Assembly runs from the inside out: grid into frame, frame and separator into the
				// stack, stack into the content view, and the content view into the cell.
				frame.Content = grid;
				stackLayout.Children.Add (frame);

				// A 1-unit line under each frame; its 10-unit side margins match the frame's
				// horizontal margin.
				var separator = new BoxView () {
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HeightRequest = 1,
					Color = Color.LightGray,
					Margin = new Thickness (10, 3, 10, 3)
				};
				stackLayout.Children.Add (separator);

				contentView.Content = stackLayout;
				viewCell.View = contentView;
				return viewCell;
			}

			/// <summary>
			/// Resolves a markup extension as if it were set on targetProperty of the first object
			/// passed. The caller's chain, nearest first, is copied ahead of parentValues into one
			/// array. For example, three local objects plus two parent values give five entries,
			/// with the parents at indexes 3 and 4.
			/// </summary>
			object ProvideValue(IMarkupExtension extension, object targetProperty, INameScope nameScope, params object[] objectAndParents) {
				var parents = new object[objectAndParents.Length + parentValues.Length];
				Array.Copy (objectAndParents, 0, parents, 0, objectAndParents.Length);
				Array.Copy (parentValues, 0, parents, objectAndParents.Length, parentValues.Length);
				// One provider is registered for both IProvideValueTarget and IReferenceProvider,
				// so extensions that need the target and those that look up names see the same
				// chain and scope.
				var valueTargetProvider = new SimpleValueTargetProvider (parents, targetProperty, nameScope);
				var serviceProvider = new XamlServiceProvider ();
				serviceProvider.Add (typeof (IProvideValueTarget), valueTargetProvider);
				serviceProvider.Add (typeof (IReferenceProvider), valueTargetProvider);
				return extension.ProvideValue (serviceProvider);
			}
		}
	}
}
