/*
 * Builds the callback quality-check screen in code as a three-row grid: a banner title, an orange
 * bar showing the poll title, and a scrolling body with case details, a prompt bar, an instruction
 * text and a Start Review button. Most dynamic values are bindings against the BindingContext,
 * such as the poll title, ID, call value, date, operator, prompt and the two commands. Fonts,
 * colours, styles and translated captions are resolved through the local ProvideValue helper.
 * ProvideValue passes each markup extension a chain made of the element and its ancestors, ending
 * with this grid. That lets resource and translation lookups resolve from the element's place in
 * the layout even before the element is attached to its parent.
 */
using CATI.Core.Resources.Fonts;
using CATI.Core.UI.Components;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using GarmeRia.UI.Common.ExtensionsXaml;
using GarmeRia.UI.PagesWithSubviews;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace CATI.Core.UI.Pages.CallBack {

	public partial class QualityCheckInterviewView : Grid {

		/// <summary>
		/// Creates every child and sets every property once, building bottom-up: each container is
		/// filled before it is added to its own parent.
		/// </summary>
		void InitializeComponent () {
			// Reuses an existing name scope or creates one, then attaches it so that the
			// NameScope.GetNameScope(this) call inside ProvideValue finds a scope rather than
			// null.
			var nameScope = NameScope.GetNameScope (this) ?? new NameScope ();
			NameScope.SetNameScope (this, nameScope);

			// Binds FlowDirection to the context's FlowDirection property, so a right-to-left
			// setting on the context mirrors the whole layout.
			SetBinding (VisualElement.FlowDirectionProperty, new Binding ("FlowDirection"));
			// With no parents passed, the chain is just this grid, so the MainGrid style is looked
			// up from the root element upward.
			Style = (Style)ProvideValue (new StaticResourceExtension { Key = "MainGrid" }, VisualElement.StyleProperty);
			// These five entries go into this grid's own ResourceDictionary, where descendants'
			// static resource lookups can reach them; calling InitializeComponent again would add
			// the same keys a second time.
			Resources.Add ("IsEqual", new Equal ());
			Resources.Add ("NotEqual", new NotEqual ());
			Resources.Add ("IsFalse", new IsFalse ());
			Resources.Add ("NullOrEmpty", new IsNullOrEmpty ());
			Resources.Add ("NotNullOrEmpty", new IsNotNullOrEmpty ());
			// The two Auto rows size to the banner and poll bar; the Star row gives the scroll
			// view all remaining height.
			RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });
			ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });

			var title = new BannerTitle ();
			Grid.SetRow (title, 0);
			Grid.SetColumn (title, 0);
			title.HorizontalOptions = LayoutOptions.Fill;
			title.VerticalOptions = LayoutOptions.Start;
			title.ReloadVisible = false;
			// The translation key is tried first, and the DefaultText is given alongside it;
			// BannerTitle.TitleProperty and the title element are passed as the target.
			title.Title = (string)ProvideValue (new TranslateString { Key = "survey.call_dispo_call_back", DefaultText = "Call Back" }, BannerTitle.TitleProperty, title);
			Children.Add (title);

			var topBar = new ContentView ();
			Grid.SetRow (topBar, 1);
			Grid.SetColumn (topBar, 0);
			topBar.HorizontalOptions = LayoutOptions.Fill;
			topBar.VerticalOptions = LayoutOptions.Start;
			// topBar is not in Children yet, so the explicit chain (topBar, then this grid)
			// supplies the parent path the resource lookup walks.
			topBar.BackgroundColor = (Color)ProvideValue (new StaticResourceExtension { Key = "SecondaryOrange" }, VisualElement.BackgroundColorProperty, topBar);

			var pollContent = new AtLeastHeightView ();
			pollContent.HorizontalOptions = LayoutOptions.Fill;
			pollContent.VerticalOptions = LayoutOptions.Start;
			// The value is written through SetValue as the double literal 40d rather than an int.
			pollContent.SetValue (AtLeastHeightView.AtLeastProperty, 40d);

			var pollTitle = new Label ();
			pollTitle.Margin = new Thickness (10, 5);
			pollTitle.HorizontalOptions = LayoutOptions.Fill;
			pollTitle.VerticalOptions = LayoutOptions.Center;
			// For this call the chain is pollTitle, pollContent, topBar, then this grid: four
			// entries, innermost first.
			pollTitle.FontFamily = (string)ProvideValue (new SourceSansProBoldFontPath (), Label.FontFamilyProperty, pollTitle, pollContent, topBar);
			pollTitle.TextColor = (Color)ProvideValue (new StaticResourceExtension { Key = "PrimaryWhite" }, Label.TextColorProperty, pollTitle, pollContent, topBar);
			// The nested path is resolved through the context's Poll property and then its Title.
			pollTitle.SetBinding (Label.TextProperty, new Binding ("Poll.Title"));
			pollContent.SetValue (AtLeastHeightView.BodyProperty, pollTitle);
			topBar.Content = pollContent;
			Children.Add (topBar);

			var scrollView = new ScrollView ();
			Grid.SetRow (scrollView, 2);
			Grid.SetColumn (scrollView, 0);
			scrollView.HorizontalOptions = LayoutOptions.Fill;
			scrollView.VerticalOptions = LayoutOptions.Fill;

			var wrapper = new StackLayout ();
			wrapper.HorizontalOptions = LayoutOptions.Fill;
			wrapper.VerticalOptions = LayoutOptions.Start;
			// The padding keeps content 20 units from the screen edges, and the spacing puts 20
			// units between each of the five stacked children.
			wrapper.Padding = new Thickness (20);
			wrapper.Spacing = 20;

			var details = new Grid ();
			details.HorizontalOptions = LayoutOptions.Fill;
			details.VerticalOptions = LayoutOptions.Start;
			// Five rows: row 0 holds the ID, row 1 is a fixed 10-unit gap, row 2 the call type and
			// value, row 3 the date and row 4 the operator. Column 0 is Auto for captions and
			// column 1 Star for values.
			details.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			details.RowDefinitions.Add (new RowDefinition { Height = new GridLength (10) });
			details.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			details.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			details.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			details.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
			details.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });

			// This empty 120-wide view sits in the Auto column 0, so it forces that column to at
			// least 120 units. Because column width is shared by all rows, the captions in rows 2
			// to 4 line up at the same x.
			var idColumn = new ContentView ();
			Grid.SetRow (idColumn, 0);
			Grid.SetColumn (idColumn, 0);
			idColumn.HorizontalOptions = LayoutOptions.Start;
			idColumn.VerticalOptions = LayoutOptions.Start;
			idColumn.WidthRequest = 120;
			details.Children.Add (idColumn);

			var idLabel = new Label ();
			Grid.SetRow (idLabel, 0);
			Grid.SetColumn (idLabel, 0);
			// The ID label spans both columns, so the combined caption and value can use the full
			// width; TailTruncation cuts any overflow with an ellipsis instead of wrapping.
			Grid.SetColumnSpan (idLabel, 2);
			idLabel.HorizontalOptions = LayoutOptions.Fill;
			idLabel.VerticalOptions = LayoutOptions.Start;
			idLabel.HorizontalTextAlignment = TextAlignment.Start;
			idLabel.VerticalTextAlignment = TextAlignment.Start;
			idLabel.LineBreakMode = LineBreakMode.TailTruncation;
			idLabel.FontSize = 16;
			idLabel.FontFamily = (string)ProvideValue (new SourceSansProFontPath (), Label.FontFamilyProperty, idLabel, details, wrapper, scrollView);
			idLabel.TextColor = (Color)ProvideValue (new StaticResourceExtension { Key = "PrimaryBlack" }, Label.TextColorProperty, idLabel, details, wrapper, scrollView);

			// The formatted text has three spans: bold translated caption, bold single space,
			// regular-weight bound ID. The space is its own span so it carries a font like its
			// neighbours.
			var idText = new FormattedString ();
			var idCaption = new Span ();
			// Spans are not laid out as children, so the chain lists the span, the formatted
			// string and the label explicitly before the outer containers.
			idCaption.FontFamily = (string)ProvideValue (new SourceSansProBoldFontPath (), Span.FontFamilyProperty, idCaption, idText, idLabel, details, wrapper, scrollView);
			idCaption.Text = (string)ProvideValue (new TranslateString { Key = "caselog.id", DefaultText = "ID:" }, Span.TextProperty, idCaption, idText, idLabel, details, wrapper, scrollView);
			idText.Spans.Add (idCaption);
			var idSeparator = new Span ();
			idSeparator.FontFamily = (string)ProvideValue (new SourceSansProBoldFontPath (), Span.FontFamilyProperty, idSeparator, idText, idLabel, details, wrapper, scrollView);
			idSeparator.Text = " ";
			idText.Spans.Add (idSeparator);
			var idValue = new Span ();
			idValue.FontFamily = (string)ProvideValue (new SourceSansProFontPath (), Span.FontFamilyProperty, idValue, idText, idLabel, details, wrapper, scrollView);
			idValue.SetBinding (Span.TextProperty, new Binding ("UserPollStateId"));
			// The decorations of the ID value come from the context, independent of the caption
			// spans.
			idValue.SetBinding (Span.TextDecorationsProperty, new Binding ("UserPollStateDecorations"));
			idText.Spans.Add (idValue);
			idLabel.FormattedText = idText;
			// The tap recognizer sits on the whole label, so tapping the caption also runs
			// DialerClickedCommand; the call value below binds the same command.
			var idTap = new TapGestureRecognizer ();
			idTap.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("DialerClickedCommand"));
			idLabel.GestureRecognizers.Add (idTap);
			details.Children.Add (idLabel);

			var callType = new Label ();
			Grid.SetRow (callType, 2);
			Grid.SetColumn (callType, 0);
			// Call type and call value both bind IsVisible to ShowNumer, so they show and hide
			// together and row 2 holds nothing visible when both are hidden.
			callType.SetBinding (VisualElement.IsVisibleProperty, new Binding ("ShowNumer"));
			callType.HorizontalOptions = LayoutOptions.Fill;
			callType.VerticalOptions = LayoutOptions.Start;
			callType.HorizontalTextAlignment = TextAlignment.Start;
			callType.VerticalTextAlignment = TextAlignment.Start;
			callType.FontSize = 16;
			callType.FontFamily = (string)ProvideValue (new SourceSansProFontPath (), Label.FontFamilyProperty, callType, details, wrapper, scrollView);
			callType.TextColor = (Color)ProvideValue (new StaticResourceExtension { Key = "PrimaryBlack" }, Label.TextColorProperty, callType, details, wrapper, scrollView);
			callType.SetBinding (Label.TextProperty, new Binding ("CallType"));
			details.Children.Add (callType);

			var callValue = new Label ();
			Grid.SetRow (callValue, 2);
			Grid.SetColumn (callValue, 1);
			callValue.SetBinding (VisualElement.IsVisibleProperty, new Binding ("ShowNumer"));
			callValue.HorizontalOptions = LayoutOptions.Fill;
			callValue.VerticalOptions = LayoutOptions.Start;
			callValue.HorizontalTextAlignment = TextAlignment.Start;
			callValue.VerticalTextAlignment = TextAlignment.Start;
			callValue.FontSize = 16;
			callValue.FontFamily = (string)ProvideValue (new SourceSansProBoldFontPath (), Label.FontFamilyProperty, callValue, details, wrapper, scrollView);
			// The value differs from its caption in two ways: a bold font and the
			// PrimaryGeoPollBlue colour key instead of PrimaryBlack.
			callValue.TextColor = (Color)ProvideValue (new StaticResourceExtension { Key = "PrimaryGeoPollBlue" }, Label.TextColorProperty, callValue, details, wrapper, scrollView);
			callValue.SetBinding (Label.TextProperty, new Binding ("CallValue"));
			// Phone decorations are bound separately from the ID decorations, so each tappable
			// value can be styled on its own.
			callValue.SetBinding (Label.TextDecorationsProperty, new Binding ("PhoneDecorations"));
			var callTap = new TapGestureRecognizer ();
			callTap.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("DialerClickedCommand"));
			callValue.GestureRecognizers.Add (callTap);
			details.Children.Add (callValue);

			var dateColumn = new ContentView ();
			Grid.SetRow (dateColumn, 3);
			Grid.SetColumn (dateColumn, 0);
			dateColumn.HorizontalOptions = LayoutOptions.Start;
			dateColumn.VerticalOptions = LayoutOptions.Start;
			dateColumn.WidthRequest = 120;
			details.Children.Add (dateColumn);

			var dateCaption = new Label ();
			Grid.SetRow (dateCaption, 3);
			Grid.SetColumn (dateCaption, 0);
			dateCaption.HorizontalOptions = LayoutOptions.Fill;
			dateCaption.VerticalOptions = LayoutOptions.Start;
			dateCaption.HorizontalTextAlignment = TextAlignment.Start;
			dateCaption.VerticalTextAlignment = TextAlignment.Start;
			dateCaption.FontSize = 16;
			dateCaption.FontFamily = (string)ProvideValue (new SourceSansProFontPath (), Label.FontFamilyProperty, dateCaption, details, wrapper, scrollView);
			dateCaption.TextColor = (Color)ProvideValue (new StaticResourceExtension { Key = "PrimaryBlack" }, Label.TextColorProperty, dateCaption, details, wrapper, scrollView);
			dateCaption.Text = (string)ProvideValue (new TranslateString { Key = "caselog.date", DefaultText = "Date:" }, Label.TextProperty, dateCaption, details, wrapper, scrollView);
			details.Children.Add (dateCaption);

			var dateValue = new Label ();
			Grid.SetRow (dateValue, 3);
			Grid.SetColumn (dateValue, 1);
			dateValue.HorizontalOptions = LayoutOptions.Fill;
			dateValue.VerticalOptions = LayoutOptions.Start;
			dateValue.HorizontalTextAlignment = TextAlignment.Start;
			dateValue.VerticalTextAlignment = TextAlignment.Start;
			dateValue.FontSize = 16;
			dateValue.FontFamily = (string)ProvideValue (new SourceSansProBoldFontPath (), Label.FontFamilyProperty, dateValue, details, wrapper, scrollView);
			dateValue.TextColor = (Color)ProvideValue (new StaticResourceExtension { Key = "PrimaryBlack" }, Label.TextColorProperty, dateValue, details, wrapper, scrollView);
			// The format keeps only the date part, so any time of day is dropped. In .NET format
			// strings "/" is the culture's date separator, so the separator shown can differ from
			// a slash.
			dateValue.SetBinding (Label.TextProperty, new Binding ("CallbackDateTimeLocal", stringFormat: "{0:yyyy/MM/dd}"));
			details.Children.Add (dateValue);

			var operatorColumn = new ContentView ();
			Grid.SetRow (operatorColumn, 4);
			Grid.SetColumn (operatorColumn, 0);
			operatorColumn.HorizontalOptions = LayoutOptions.Start;
			operatorColumn.VerticalOptions = LayoutOptions.Start;
			operatorColumn.WidthRequest = 120;
			details.Children.Add (operatorColumn);

			var operatorCaption = new Label ();
			Grid.SetRow (operatorCaption, 4);
			Grid.SetColumn (operatorCaption, 0);
			operatorCaption.HorizontalOptions = LayoutOptions.Fill;
			operatorCaption.VerticalOptions = LayoutOptions.Start;
			operatorCaption.HorizontalTextAlignment = TextAlignment.Start;
			operatorCaption.VerticalTextAlignment = TextAlignment.Start;
			operatorCaption.FontSize = 16;
			operatorCaption.FontFamily = (string)ProvideValue (new SourceSansProFontPath (), Label.FontFamilyProperty, operatorCaption, details, wrapper, scrollView);
			operatorCaption.TextColor = (Color)ProvideValue (new StaticResourceExtension { Key = "PrimaryBlack" }, Label.TextColorProperty, operatorCaption, details, wrapper, scrollView);
			operatorCaption.Text = (string)ProvideValue (new TranslateString { Key = "callback.quality_check_operator", DefaultText = "Operator:" }, Label.TextProperty, operatorCaption, details, wrapper, scrollView);
			details.Children.Add (operatorCaption);

			var operatorValue = new Label ();
			Grid.SetRow (operatorValue, 4);
			Grid.SetColumn (operatorValue, 1);
			operatorValue.HorizontalOptions = LayoutOptions.Fill;
			operatorValue.VerticalOptions = LayoutOptions.Start;
			operatorValue.HorizontalTextAlignment = TextAlignment.Start;
			operatorValue.VerticalTextAlignment = TextAlignment.Start;
			operatorValue.FontSize = 16;
			operatorValue.FontFamily = (string)ProvideValue (new SourceSansProBoldFontPath (), Label.FontFamilyProperty, operatorValue, details, wrapper, scrollView);
			operatorValue.TextColor = (Color)ProvideValue (new StaticResourceExtension { Key = "PrimaryBlack" }, Label.TextColorProperty, operatorValue, details, wrapper, scrollView);
			operatorValue.SetBinding (Label.TextProperty, new Binding ("Operator"));
			details.Children.Add (operatorValue);
			// The details grid joins the stack only after all its rows are filled, making it the
			// first of the stack's children.
			wrapper.Children.Add (details);

			// The prompt bar is one Auto row with an Auto icon column and a Star text column, so
			// the prompt text takes whatever width the icon leaves.
			var promptBar = new Grid ();
			promptBar.HorizontalOptions = LayoutOptions.Fill;
			promptBar.VerticalOptions = LayoutOptions.Start;
			promptBar.BackgroundColor = (Color)ProvideValue (new StaticResourceExtension { Key = "SecondaryLightBlue" }, VisualElement.BackgroundColorProperty, promptBar, wrapper, scrollView);
			promptBar.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			promptBar.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
			promptBar.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });

			// The frame is 40 by 40 with corner radius 30, more than half its side of 20. Padding
			// 0 gives the icon label the full 40 units, and the 10-unit margin keeps it off the
			// bar's edges.
			var layoutCircle = new Frame ();
			Grid.SetRow (layoutCircle, 0);
			Grid.SetColumn (layoutCircle, 0);
			layoutCircle.HorizontalOptions = LayoutOptions.Center;
			layoutCircle.VerticalOptions = LayoutOptions.Center;
			layoutCircle.WidthRequest = 40;
			layoutCircle.HeightRequest = 40;
			layoutCircle.CornerRadius = 30f;
			layoutCircle.Padding = new Thickness (0);
			layoutCircle.Margin = new Thickness (10);
			layoutCircle.BackgroundColor = (Color)ProvideValue (new StaticResourceExtension { Key = "PrimaryGeoPollBlue" }, VisualElement.BackgroundColorProperty, layoutCircle, promptBar, wrapper, scrollView);

			var logo = new Label ();
			logo.Style = (Style)ProvideValue (new StaticResourceExtension { Key = "FooterIcon" }, VisualElement.StyleProperty, logo, layoutCircle, promptBar, wrapper, scrollView);
			// The global:: prefix forces lookup of CATI from the root namespace rather than
			// through the enclosing CATI.Core namespaces or the imported Fonts namespace.
			logo.Text = global::CATI.Core.Resources.Fonts.CATI.Font.MenuItemCallback;
			layoutCircle.Content = logo;
			promptBar.Children.Add (layoutCircle);

			// Unlike the other labels here, the prompt sets no FontFamily or layout options, so it
			// keeps the defaults for those.
			var prompt = new Label ();
			Grid.SetRow (prompt, 0);
			Grid.SetColumn (prompt, 1);
			prompt.Margin = new Thickness (5);
			prompt.FontSize = 16;
			prompt.TextColor = (Color)ProvideValue (new StaticResourceExtension { Key = "PrimaryBlack" }, Label.TextColorProperty, prompt, promptBar, wrapper, scrollView);
			prompt.SetBinding (Label.TextProperty, new Binding ("Prompt"));
			promptBar.Children.Add (prompt);
			wrapper.Children.Add (promptBar);

			var questionsReady = new Label ();
			questionsReady.HorizontalOptions = LayoutOptions.Fill;
			questionsReady.VerticalOptions = LayoutOptions.Start;
			questionsReady.HorizontalTextAlignment = TextAlignment.Start;
			questionsReady.VerticalTextAlignment = TextAlignment.Start;
			questionsReady.FontSize = 16;
			questionsReady.FontFamily = (string)ProvideValue (new SourceSansProFontPath (), Label.FontFamilyProperty, questionsReady, wrapper, scrollView);
			questionsReady.TextColor = (Color)ProvideValue (new StaticResourceExtension { Key = "PrimaryBlack" }, Label.TextColorProperty, questionsReady, wrapper, scrollView);
			// The default text holds escaped double quotes, so the button's caption appears quoted
			// when the translation key is not found.
			questionsReady.Text = (string)ProvideValue (new TranslateString { Key = "callback.quality_check_questions_ready", DefaultText = "Please have your quality control questions ready for the respondent before you press \"Start Review\"" }, Label.TextProperty, questionsReady, wrapper, scrollView);
			wrapper.Children.Add (questionsReady);

			// The 40-unit spacer plus the stack spacing of 20 on each side puts 80 units between
			// the instruction text and the button.
			var spacer = new ContentView ();
			spacer.HorizontalOptions = LayoutOptions.Fill;
			spacer.VerticalOptions = LayoutOptions.Start;
			spacer.HeightRequest = 40;
			wrapper.Children.Add (spacer);

			var reviewButton = new Button ();
			reviewButton.Style = (Style)ProvideValue (new StaticResourceExtension { Key = "ButtonProceed" }, VisualElement.StyleProperty, reviewButton, wrapper, scrollView);
			reviewButton.HorizontalOptions = LayoutOptions.Center;
			reviewButton.VerticalOptions = LayoutOptions.Start;
			reviewButton.Text = (string)ProvideValue (new TranslateString { Key = "callback.quality_check_start", DefaultText = "Start Review" }, Button.TextProperty, reviewButton, wrapper, scrollView);
			// The button is bound to a command, so the command's CanExecute also decides whether
			// the button is enabled.
			reviewButton.SetBinding (Button.CommandProperty, new Binding ("StartReviewCommand"));
			wrapper.Children.Add (reviewButton);

			// The scroll view gets its content only once the stack is complete, and it is added
			// last, into row 2.
			scrollView.Content = wrapper;
			Children.Add (scrollView);
		}

		/// <summary>
		/// Resolves one markup extension as if it were applied to the first element in parents. For
		/// example, the pollTitle call passes three parents, so the chain has four entries:
		/// pollTitle, pollContent, topBar, this grid. Callers cast the returned object, so a
		/// resource of the wrong type fails at their cast.
		/// </summary>
		object ProvideValue (IMarkupExtension extension, BindableProperty property, params object[] parents) {
			var chain = new object[parents.Length + 1];
			parents.CopyTo (chain, 0);
			// This grid is always appended last, so every lookup chain ends at the root even when
			// the intermediate elements are not yet attached.
			chain[parents.Length] = this;
			var services = new XamlServiceProvider ();
			// The provider treats chain[0] as the target object and property as the target
			// property; the name scope is the one attached in InitializeComponent.
			var target = new SimpleValueTargetProvider (chain, property, NameScope.GetNameScope (this));
			// The same provider instance is registered under both service types, so the extension
			// sees one consistent view of the target and its parents.
			services.Add (typeof (IProvideValueTarget), target);
			services.Add (typeof (IReferenceProvider), target);
			return extension.ProvideValue (services);
		}
	}
}
