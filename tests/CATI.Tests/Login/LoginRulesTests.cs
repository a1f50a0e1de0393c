using System.Globalization;
using CATI.Core.Extensions;
using CATI.Core.Network;
using GarmeRia.Core.Extensions;
using Xunit;

namespace CATI.Tests.Login
{
    /// <summary>
    /// The rules the login views check before sending anything: the e-mail's form (login and register)
    /// and the new password's (set-password view: at least 8 characters, one of them not a letter or
    /// digit); and the position that the profile's address lookup sends.
    /// </summary>
    public class LoginRulesTests
    {
        [Fact]
        public void EmailAndPasswordRules()
        {
            Assert.True("amina@example.org".IsEmail());
            Assert.False("amina@".IsEmail());
            Assert.False("amina example.org".IsEmail());
            Assert.False("".IsEmail());

            Assert.True("password1!".IsPasswordValid());
            Assert.False("password1".IsPasswordValid());
            Assert.False("pass1!".IsPasswordValid());
            Assert.False(((string)null).IsPasswordValid());
        }

        /// <summary>
        /// The profile's address lookup sends the device's position with a decimal point, also on a
        /// device set to a language that writes a decimal comma.
        /// </summary>
        [Fact]
        public void AddressLookupSendsThePositionWithADecimalPoint()
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                var uri = new RequestLocationStreetData(-1.2864, 36.8172, "en").GetUri("http://127.0.0.1/");

                Assert.Contains("lat=-1.2864&lon=36.8172&query=-1.2864%2c36.8172&", uri);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
