/*
 * A banner view that forwards link taps on its HtmlLabel to a bindable LinkCommand, so a page or
 * view model can decide what a tap does.
 */
using GarmeRia.UI.Common.Components;
using Xamarin.Forms;

using System.Windows.Input;

namespace CATI.Core.UI.Components
{
    public partial class BannerNoNetwork : AtLeastHeightView
    {
        public BannerNoNetwork()
        {
            InitializeComponent();

            //events
            HtmlLabel.LinkCommand = new Command(() =>
            {
                // A null LinkCommand, or one whose CanExecute is false, makes the tap do nothing;
                // null is always passed as the parameter.
                if (LinkCommand?.CanExecute(null) ?? false)
                {
                    LinkCommand.Execute(null);
                }
            });
        }

        /// <summary>
        /// Defaults to null and binds one-way, so the command comes from the binding source.
        /// </summary>
        public static BindableProperty LinkCommandProperty = BindableProperty.Create(
            nameof(LinkCommand),
            typeof(ICommand),
            typeof(BannerNoNetwork),
            default(ICommand),
            defaultBindingMode: BindingMode.OneWay
        );

        public ICommand LinkCommand
        {
            get => (ICommand)GetValue(LinkCommandProperty);
            set => SetValue(LinkCommandProperty, value);
        }
    }
}
