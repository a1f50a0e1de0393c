/*
 * Calls each converter directly through Run, with bool as the target type and the invariant
 * culture, and checks the boxed bool it returns. Parameters are mostly strings, as XAML passes
 * them. The tests show each converter turning that text into the value's kind: an enum name, an
 * integer or a decimal.
 */
using System.Globalization;
using GarmeRia.UI.Common.ExtensionsXaml;
using Xunit;

namespace CATI.Tests.UI
{
    /// <summary>
    /// The views show and hide parts through these converters, with the parameter given as XAML
    /// text: "{Binding PollCount, Converter={StaticResource Equal}, ConverterParameter=0}".
    /// </summary>
    public class ConvertersTests
    {
        private static object Run(Xamarin.Forms.IValueConverter converter, object value, object parameter = null)
        {
            return converter.Convert(value, typeof(bool), parameter, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A local enum shows that Equal matches an enum value against its name as text.
        /// </summary>
        private enum SampleType { ManualInput, UniqueCodeInput }

        [Fact]
        public void EqualAndNotEqualCompareTheValueWithTheParameterText()
        {
            Assert.Equal(true, Run(new Equal(), 0, "0"));
            Assert.Equal(false, Run(new Equal(), 3, "0"));
            Assert.Equal(true, Run(new Equal(), SampleType.ManualInput, "ManualInput"));
            Assert.Equal(false, Run(new Equal(), SampleType.UniqueCodeInput, "ManualInput"));
            Assert.Equal(false, Run(new NotEqual(), 0, "0"));
            Assert.Equal(true, Run(new NotEqual(), SampleType.UniqueCodeInput, "ManualInput"));
        }

        [Fact]
        public void NumberComparisonsReadTheParameterAsANumber()
        {
            Assert.Equal(true, Run(new GreaterThan(), 2, "0"));
            Assert.Equal(false, Run(new GreaterThan(), 0, "0"));
            Assert.Equal(true, Run(new GreaterThanOrEqual(), 0, "0"));
            // LessThan also takes a non-string parameter: 5.5 against int 99 is true, while a
            // decimal 100 against "99" is false.
            Assert.Equal(true, Run(new LessThan(), 5.5d, 99));
            Assert.Equal(false, Run(new LessThan(), 100m, "99"));
            // A null value, or one that is not a number, gives false rather than an exception.
            Assert.Equal(false, Run(new GreaterThan(), null, "0"));
            Assert.Equal(false, Run(new GreaterThan(), "many", "0"));
        }

        [Fact]
        public void NullAndEmptyChecksAndNegation()
        {
            // Both null and an empty string count as empty.
            Assert.Equal(true, Run(new IsNullOrEmpty(), null));
            Assert.Equal(true, Run(new IsNullOrEmpty(), ""));
            Assert.Equal(false, Run(new IsNullOrEmpty(), "x"));
            Assert.Equal(true, Run(new IsNotNullOrEmpty(), "x"));
            Assert.Equal(false, Run(new IsNotNullOrEmpty(), ""));
            Assert.Equal(true, Run(new IsNull(), null));
            // IsNotNull only rejects null, so an empty string passes.
            Assert.Equal(true, Run(new IsNotNull(), ""));
            Assert.Equal(true, Run(new IsFalse(), false));
            Assert.Equal(false, Run(new IsFalse(), true));
        }
    }
}
