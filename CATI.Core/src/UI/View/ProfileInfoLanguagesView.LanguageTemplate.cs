/*
 * Builds in code the visual template for one entry in the profile's language list: a container
 * holding a grid of titles, value labels and pickers. Controls inside the template bind to the
 * entry's own properties, such as IsEditable and the proficiency fields. Link commands and picker
 * option lists come from the BindingContext of the element named ProfileLanguage. Styles, colours
 * and converters come through FindStaticResource, and title text comes through Translate.
 */
using CATI.Core.UI.Components;
using CATI.Core.UI.ViewComponent.Vm;
using GarmeRia.InversionOfControl.Messaging;
using GarmeRia.Package.AuthenticationEmail.Vm.Base;
using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfileInfoLanguagesView : ContentView
	{
		public ProfileInfoLanguagesView()
		{
			InitializeComponent();
			// The view's binding context is whichever instance DependencyService returns for
			// IVmProfileLanguages.
			BindingContext = DependencyService.Get<IVmProfileLanguages> ();
		}

		private object LoadLanguageTemplate()
		{
			// The ProfileLanguage element is used as an explicit binding source, so entry-level
			// controls can reach the list's view model while their own binding context stays the
			// entry.
			var languageList = this.FindByName<Element>("ProfileLanguage");

			var item = new ContentView
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Start,
				Padding = new Thickness(10, 2.5, 10, 0),
				BackgroundColor = Color.Transparent
			};
			// When the entry's IsEditable matches "True", the background becomes semi-transparent
			// white; otherwise it keeps the Transparent value from the initializer.
			var editableTrigger = new DataTrigger(typeof(ContentView))
			{
				Binding = new Binding("IsEditable"),
				Value = "True"
			};
			editableTrigger.Setters.Add(new Setter
			{
				Property = VisualElement.BackgroundColorProperty,
				Value = Color.FromHex("#88FFFFFF")
			});
			item.Triggers.Add(editableTrigger);

			var grid = new Grid
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Start,
				RowSpacing = 2.5,
				ColumnSpacing = 5
			};
			// Three equal star columns and five auto rows. Row 0 holds the headers, row 1 the
			// culture and understanding boxes, row 2 the skill titles, row 3 their boxes and row 4
			// the separator.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var languageTitle = new LabelHtmlSimple();
			Grid.SetRow(languageTitle, 0);
			Grid.SetColumn(languageTitle, 0);
			Grid.SetColumnSpan(languageTitle, 2);
			// This title and languageLinksTitle share row 0, columns 0–1. This one binds IsVisible
			// to IsEditable; the other binds it through the IsFalse converter, so which one shows
			// follows IsEditable.
			languageTitle.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditable"));
			languageTitle.SetValue(LabelHtmlSimple.StyleIdentifierProperty, "LanguageTitle");
			languageTitle.BaseSpanStyle = (Style)FindStaticResource("LanguageTitle_base");
			languageTitle.SetBinding(LabelHtmlSimple.LinkCommandProperty, new Binding("BindingContext.ListLinkCommand", source: languageList));
			// Binding "." passes the entry itself as the link parameter, so ListLinkCommand can
			// tell which language a clicked link belongs to.
			languageTitle.SetBinding(LabelHtmlSimple.LinkCommandParameterProperty, new Binding("."));
			languageTitle.Html = Translate("login.language", "Language:");
			grid.Children.Add(languageTitle);

			var languageLinksTitle = new LabelHtmlSimple();
			Grid.SetRow(languageLinksTitle, 0);
			Grid.SetColumn(languageLinksTitle, 0);
			Grid.SetColumnSpan(languageLinksTitle, 2);
			languageLinksTitle.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditable", converter: (IValueConverter)FindStaticResource("IsFalse")));
			languageLinksTitle.SetValue(LabelHtmlSimple.StyleIdentifierProperty, "LanguageTitle");
			languageLinksTitle.BaseSpanStyle = (Style)FindStaticResource("LanguageTitle_base");
			languageLinksTitle.SetBinding(LabelHtmlSimple.LinkCommandProperty, new Binding("BindingContext.ListLinkCommand", source: languageList));
			languageLinksTitle.SetBinding(LabelHtmlSimple.LinkCommandParameterProperty, new Binding("."));
			// The remove: and edit: hrefs in this HTML are what reach ListLinkCommand, together
			// with the entry.
			languageLinksTitle.Html = Translate("login.language_remove_or_edit", "Language: (<a href=\"remove:\">Remove</a> / <a href=\"edit:\">Edit</a>)");
			grid.Children.Add(languageLinksTitle);

			// The culture picker lists AvailableLanguages by FullName and spans the first two
			// columns of row 1.
			var cultureBox = CreateAnswerBox(1, 0, "CultureDisplay", "CultureTextColor", "CultureIndex", "BindingContext.AvailableLanguages", "FullName", languageList);
			Grid.SetColumnSpan(cultureBox, 2);
			grid.Children.Add(cultureBox);

			grid.Children.Add(CreateTitle(0, 2, "login.understanding", "Understanding:"));

			var understandingBox = CreateAnswerBox(1, 2, "UnderstandingDisplay", "UnderstandingTextColor", "UnderstandingProficiency", "BindingContext.ProficiencyOptions", "Translation", languageList);
			understandingBox.BackgroundColor = (Color)FindStaticResource("PrimaryWhite");
			grid.Children.Add(understandingBox);

			grid.Children.Add(CreateTitle(2, 0, "login.spoken", "Spoken:"));
			// The path "SpokeProficiency" is passed as written.
			grid.Children.Add(CreateAnswerBox(3, 0, "SpokenDisplay", "SpokenTextColor", "SpokeProficiency", "BindingContext.ProficiencyOptions", "Translation", languageList));

			grid.Children.Add(CreateTitle(2, 1, "login.reading", "Reading:"));
			grid.Children.Add(CreateAnswerBox(3, 1, "ReadingDisplay", "ReadingTextColor", "ReadingProficiency", "BindingContext.ProficiencyOptions", "Translation", languageList));

			grid.Children.Add(CreateTitle(2, 2, "login.written", "Written:"));
			grid.Children.Add(CreateAnswerBox(3, 2, "WritingDisplay", "WritingTextColor", "WritingProficiency", "BindingContext.ProficiencyOptions", "Translation", languageList));

			var separator = new ContentView
			{
				HeightRequest = 1,
				Margin = new Thickness(0)
			};
			// A 1-unit-high line across all three columns in the last row visually separates
			// consecutive entries.
			Grid.SetRow(separator, 4);
			Grid.SetColumn(separator, 0);
			Grid.SetColumnSpan(separator, 3);
			separator.BackgroundColor = (Color)FindStaticResource("PrimaryWhite");
			grid.Children.Add(separator);

			item.Content = grid;
			return item;
		}

		/// <summary>
		/// Titles get no IsVisible binding, so they stay visible whether or not the entry is
		/// editable.
		/// </summary>
		private LabelHtmlSimple CreateTitle(int row, int column, string key, string defaultText)
		{
			var title = new LabelHtmlSimple();
			Grid.SetRow(title, row);
			Grid.SetColumn(title, column);
			title.BaseSpanStyle = (Style)FindStaticResource("LanguageTitle_base");
			title.Html = Translate(key, defaultText);
			return title;
		}

		private Grid CreateAnswerBox(int row, int column, string displayPath, string textColorPath, string selectedIndexPath, string itemsSourcePath, string itemDisplayPath, Element languageList)
		{
			// The three children get no row or column, so they overlap in the box's single cell.
			// The text label always shows; the dropdown label and the picker appear only when
			// IsEditable is true.
			var box = new Grid();
			Grid.SetRow(box, row);
			Grid.SetColumn(box, column);
			box.Style = (Style)FindStaticResource("QuestionBox");

			var display = new Label();
			display.Style = (Style)FindStaticResource("QuestionText");
			display.SetBinding(Label.TextProperty, new Binding(displayPath));
			display.SetBinding(Label.TextColorProperty, new Binding(textColorPath));
			box.Children.Add(display);

			var dropdown = new Label();
			dropdown.Style = (Style)FindStaticResource("QuestionDropdown");
			dropdown.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditable"));
			box.Children.Add(dropdown);

			var picker = new PickerTranslatable();
			picker.Style = (Style)FindStaticResource("QuestionPicker");
			picker.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditable"));
			// Picker.SelectedIndex binds two-way by default, so a choice writes the index back to
			// the entry's property.
			picker.SetBinding(Picker.SelectedIndexProperty, new Binding(selectedIndexPath));
			picker.SetBinding(Picker.ItemsSourceProperty, new Binding(itemsSourcePath, source: languageList));
			// ItemDisplayBinding picks the property shown for each option, for example FullName
			// for languages or Translation for proficiency levels.
			picker.ItemDisplayBinding = new Binding(itemDisplayPath);
			box.Children.Add(picker);

			return box;
		}

		private object FindStaticResource(string key)
		{
			// The view's own resources are searched first, then the application's. A missing key
			// returns null: the Style casts then give no style, while the Color casts throw on
			// unboxing.
			if (Resources != null && Resources.TryGetValue(key, out object value))
				return value;
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			return null;
		}

		private static string Translate(string key, string defaultText)
		{
			var translation = new TranslateString { Key = key, DefaultText = defaultText };
			// ProvideValue is called with a null service provider, so the translation is resolved
			// directly in code rather than through XAML.
			return (string)((IMarkupExtension)translation).ProvideValue(null);
		}
	}
}
