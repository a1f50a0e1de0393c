/*
 * Builds a grid that shows one language entry of a user profile. The top rows hold a language
 * title and value spanning two columns, with an understanding pair beside them. Below come spoken,
 * reading and written pairs, then a full-width separator. Title labels get their text from a
 * TranslateString markup extension. Value boxes bind their label text to paths on the inherited
 * binding context. Styles and colors come from FindResource.
 */
using System.Collections.Generic;


using GarmeRia.Package.Translator;
using GarmeRia.UI.Common.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace CATI.Core.UI.View
{
	public partial class SettingsUserProfileView : Grid
	{
		private Xamarin.Forms.View CreateLanguageTemplate()
		{
			var grid = new Grid
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Start,
				RowSpacing = 2.5,
				ColumnSpacing = 5d
			};
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			// The title spans columns 0–1 of row 0 and is shown only while the bound IsEditable is
			// true.
			var languageTitle = CreateTitle(0, 0, "", "Language:");
			Grid.SetColumnSpan(languageTitle, 2);
			languageTitle.SetBinding(VisualElement.IsVisibleProperty, "IsEditable");
			languageTitle.SetValue(LabelHtmlSimple.StyleIdentifierProperty, "LanguageTitle");
			grid.Children.Add(languageTitle);

			var languageBox = CreateValueBox(1, 0, "CultureDisplay");
			Grid.SetColumnSpan(languageBox, 2);
			grid.Children.Add(languageBox);

			// Understanding sits in column 2 of rows 0 and 1, beside the language pair, so the
			// first two rows fill all three star columns.
			grid.Children.Add(CreateTitle(0, 2, "login.understanding", "Understanding:"));
			var understandingBox = CreateValueBox(1, 2, "UnderstandingDisplay");
			understandingBox.BackgroundColor = FindResource<Color>("PrimaryWhite");
			grid.Children.Add(understandingBox);

			grid.Children.Add(CreateTitle(2, 0, "login.spoken", "Spoken:"));
			grid.Children.Add(CreateValueBox(3, 0, "SpokenDisplay"));

			grid.Children.Add(CreateTitle(2, 1, "login.reading", "Reading:"));
			grid.Children.Add(CreateValueBox(3, 1, "ReadingDisplay"));

			grid.Children.Add(CreateTitle(2, 2, "login.written", "Written:"));
			grid.Children.Add(CreateValueBox(3, 2, "WritingDisplay"));

			var separator = new ContentView
			{
				HeightRequest = 1d,
				Margin = new Thickness(0d),
				BackgroundColor = FindResource<Color>("PrimaryWhite")
			};
			// Row 4 is the last of the five auto rows, and spanning all three columns gives a
			// 1-unit line across the whole width.
			Grid.SetRow(separator, 4);
			Grid.SetColumn(separator, 0);
			Grid.SetColumnSpan(separator, 3);
			grid.Children.Add(separator);

			return grid;
		}

		private LabelHtmlSimple CreateTitle(int row, int column, string key, string defaultText)
		{
			var title = new LabelHtmlSimple();
			Grid.SetRow(title, row);
			Grid.SetColumn(title, column);
			title.BaseSpanStyle = FindResource<Style>("LanguageTitle_base");
			var translation = new TranslateString { Key = key, DefaultText = defaultText };
			// The extension is called with a null service provider, and its result is cast to
			// string.
			title.Html = (string)((IMarkupExtension)translation).ProvideValue(null);
			return title;
		}

		private Grid CreateValueBox(int row, int column, string path)
		{
			var box = new Grid();
			Grid.SetRow(box, row);
			Grid.SetColumn(box, column);
			box.Style = FindResource<Style>("QuestionBox");

			var label = new Label();
			label.Style = FindResource<Style>("QuestionText");
			// The path resolves against the label's inherited BindingContext, not against this
			// view.
			label.SetBinding(Label.TextProperty, path);
			label.TextColor = FindResource<Color>("PrimaryBlack");
			box.Children.Add(label);
			return box;
		}

		private T FindResource<T>(string key)
		{
			// The search walks from this view up its parents, and the first dictionary holding the
			// key wins. A value of another type makes the cast throw InvalidCastException.
			for (Element element = this; element != null; element = element.Parent)
			{
				if (element is VisualElement visual && visual.Resources != null && visual.Resources.TryGetValue(key, out var value))
					return (T)value;
			}
			if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
				return (T)appValue;
			// The key was found in neither a visual ancestor nor the application resources.
			throw new KeyNotFoundException(key);
		}
	}
}
