/*
 * Builds cell templates for list items in the earnings view: link items show an underlined 18pt
 * label and title items a plain 16pt label, each bound to the item's Text. Styles and colors come
 * from a resource lookup that walks up the element tree before falling back to application
 * resources.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CATI.Core.UI.Pages.Billing
{
    public partial class EarningsHomeView : Grid
    {
        private DataTemplate CreateLinkItemTemplate()
        {
            // The lambda runs each time the template creates content, so resources are looked up
            // then, not when the template is built.
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    Style = FindResource<Style>("TitleLabel"),
                    FontSize = 18,
                    TextColor = FindResource<Color>("PrimaryQuaviVioBlue"),
                    TextDecorations = TextDecorations.Underline
                };
                label.SetBinding(Label.TextProperty, "Text");
                return new ViewCell { View = label };
            });
        }

        private DataTemplate CreateTitleItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    Style = FindResource<Style>("TitleLabel"),
                    FontSize = 16,
                    TextColor = FindResource<Color>("PrimaryDarkBlue")
                };
                label.SetBinding(Label.TextProperty, "Text");
                return new ViewCell { View = label };
            });
        }

        /// <summary>
        /// Searches this element and then each parent, nearest first, so a closer dictionary
        /// overrides an ancestor's. If none has the key, application resources are tried, and a
        /// missing key throws.
        /// </summary>
        private T FindResource<T>(string key)
        {
            object value;
            Element element = this;
            while (element != null)
            {
                if (element is VisualElement visualElement && visualElement.Resources != null
                    && visualElement.Resources.TryGetValue(key, out value))
                {
                    return (T)value;
                }
                element = element.Parent;
            }

            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
            {
                return (T)value;
            }

            throw new InvalidOperationException($"StaticResource not found for key {key}");
        }
    }
}
