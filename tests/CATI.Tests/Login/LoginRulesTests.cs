using CATI.Core.Extensions;
using GarmeRia.Core.Extensions;
using Xunit;

namespace CATI.Tests.Login
{
    /// <summary>
    /// The rules the login views check before sending anything: the e-mail's form (login and register)
    /// and the new password's (set-password view: at least 8 characters, one of them not a letter or
    /// digit).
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
    }
}
