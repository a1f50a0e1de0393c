using Xamarin.Forms;

namespace GarmeRia.UI.Common.Components
{
    /// <summary>
    /// A bar filled to Percent (0 to 1) in ProgressColor, inset by BackgroundMargin from its
    /// background.
    /// </summary>
    public class ProgressBar : ContentView, IProgressDisplay
    {
        /// <summary>
        /// Backs Percent.
        /// </summary>
        public static readonly BindableProperty PercentProperty = BindableProperty.Create(
            nameof(Percent), typeof(double), typeof(ProgressBar), 0d,
            propertyChanged: (b, o, n) => ((ProgressBar)b)._bar.Progress = (double)n);

        /// <summary>
        /// Backs ProgressColor.
        /// </summary>
        public static readonly BindableProperty ProgressColorProperty = BindableProperty.Create(
            nameof(ProgressColor), typeof(Color), typeof(ProgressBar), Color.Default,
            propertyChanged: (b, o, n) => ((ProgressBar)b)._bar.ProgressColor = (Color)n);

        /// <summary>
        /// Backs BackgroundMargin.
        /// </summary>
        public static readonly BindableProperty BackgroundMarginProperty = BindableProperty.Create(
            nameof(BackgroundMargin), typeof(Thickness), typeof(ProgressBar), default(Thickness),
            propertyChanged: (b, o, n) => ((ProgressBar)b)._bar.Margin = (Thickness)n);

        private readonly Xamarin.Forms.ProgressBar _bar;

        /// <summary>
        /// Creates an empty bar.
        /// </summary>
        public ProgressBar()
        {
            _bar = new Xamarin.Forms.ProgressBar { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill };
            Content = _bar;
        }

        /// <summary>
        /// How full the bar is, from 0 to 1.
        /// </summary>
        public double Percent
        {
            get => (double)GetValue(PercentProperty);
            set => SetValue(PercentProperty, value);
        }

        /// <summary>
        /// The colour of the filled part.
        /// </summary>
        public Color ProgressColor
        {
            get => (Color)GetValue(ProgressColorProperty);
            set => SetValue(ProgressColorProperty, value);
        }

        /// <summary>
        /// The space between the background's edge and the bar.
        /// </summary>
        public Thickness BackgroundMargin
        {
            get => (Thickness)GetValue(BackgroundMarginProperty);
            set => SetValue(BackgroundMarginProperty, value);
        }

        /// <summary>
        /// Sets Percent.
        /// </summary>
        public void UpdateProgress(double progress)
        {
            Percent = progress;
        }
    }
}
