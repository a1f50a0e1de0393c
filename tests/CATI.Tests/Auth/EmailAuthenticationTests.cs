/*
 * Each test gets a fresh folder with a SQLite key-value table, an Authentication over it, and
 * settings that point requests at the fixture's REST URL. The requests and login methods run over
 * a real RestServiceNetHttp. A new Authentication built from the same table then shows what was
 * persisted. The server is shared by the whole class, so a change made there, such as a password
 * set by the confirmation-code test, stays for the other tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CATI.Tests.Support;
using GarmeRia.Database.Relational;
using GarmeRia.Database.RelationalSqLite;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Network.NetStandard;
using GarmeRia.Package.Authentication;
using GarmeRia.Package.Authentication.Network;
using GarmeRia.Package.AuthenticationEmail;
using GarmeRia.Package.AuthenticationEmail.Network;
using Xunit;

namespace CATI.Tests.Auth
{
    /// <summary>
    /// The e-mail login jobs through the real request classes, login methods and Authentication against the
    /// server stand-in: the e-mail check, the password and side-door logins with the session kept in the
    /// app's key-value table, and setting a password with the e-mailed confirmation code.
    /// </summary>
    public class EmailAuthenticationTests : IClassFixture<ServerFixture>, IDisposable
    {
        private readonly ServerFixture _server;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test opens its own database in its
        /// own folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "auth-" + Guid.NewGuid().ToString("N"));
        private readonly IDatabaseRelational _db;
        private readonly Authentication _auth;
        private readonly Settings _settings;
        private readonly IRestService _rest = new RestServiceNetHttp();

        /// <summary>Opens a key-value table as the app's database does and points the settings at the server.</summary>
        public EmailAuthenticationTests(ServerFixture server)
        {
            _server = server;
            Directory.CreateDirectory(_folder);
            _db = new DatabaseFactoryMobileSqLiteAsync().GetRelationalBuilder().Build(_folder, "Cati.db");
            _db.CreateTable<KeyValueSql>();
            // The session lives in the key-value table, not only in this object, and the later
            // checks depend on that.
            _auth = new Authentication(Storage());
            // With this Authentication as AuthProvider, requests made through the settings carry
            // whatever token it holds at that moment.
            _settings = new Settings { ApiEndpoint = server.RestUrl, AuthProvider = _auth };
        }

        /// <summary>
        /// Each call wraps the same table in a new storage object, so an Authentication built on it
        /// sees only what was written to the table.
        /// </summary>
        private KeyValueStorageSql Storage() => new KeyValueStorageSql(_db.GetTable<KeyValueSql>(false));

        [Fact]
        public async Task EmailCheckTellsKnownInactiveBlockedAndUnknownApart()
        {
            // Four seeded accounts cover the four answers: found, inactive, unknown and
            // blacklisted.
            var amina = await new RequestEnumeratorIdCheck("amina@example.org").DoRequestAsync(_rest, _settings.ApiEndpoint, _settings.AuthProvider);
            var david = await new RequestEnumeratorIdCheck("david@example.org").DoRequestAsync(_rest, _settings.ApiEndpoint, _settings.AuthProvider);
            var nobody = await new RequestEnumeratorIdCheck("nobody@example.org").DoRequestAsync(_rest, _settings.ApiEndpoint, _settings.AuthProvider);
            var esther = await new RequestEnumeratorIdCheck("esther@example.org").DoRequestAsync(_rest, _settings.ApiEndpoint, _settings.AuthProvider);

            Assert.Equal(RequestEnumeratorIdCodes.UserFound, (RequestEnumeratorIdCodes)amina.Code);
            Assert.False(amina.NeedPWReset);
            Assert.Equal(RequestEnumeratorIdCodes.InSystemAndInactive, (RequestEnumeratorIdCodes)david.Code);
            Assert.Equal(RequestEnumeratorIdCodes.UserNotFound, (RequestEnumeratorIdCodes)nobody.Code);
            Assert.Equal(RequestEnumeratorIdCodes.Blacklisted, (RequestEnumeratorIdCodes)esther.Code);
        }

        [Fact]
        public async Task PasswordLoginKeepsTheSessionAndAWrongPasswordKeepsNothing()
        {
            var method = new AuthenticationMethodEmail(_rest, _settings);

            // A failed login gives no token, and the login method by itself stores nothing, so
            // _auth stays logged out.
            var wrong = await method.Authenticate(Keys("amina@example.org", "not-her-password"));
            Assert.Equal(AuthenticationResponseCode.AuthFailure, wrong.ResponseCode);
            Assert.Null(wrong.Token);
            Assert.False(_auth.IsLoggedIn);

            var right = await method.Authenticate(Keys("amina@example.org", "amina-pass-1"));
            Assert.Equal(AuthenticationResponseCode.Success, right.ResponseCode);
            // The login method only returns the user id and token. The test stores them the way
            // the app does after a successful login.
            _auth.SetUserId(right.UserId);
            _auth.SetToken(right.Token);

            // A fresh Authentication reads the session back from the table, and the token opens the profile.
            var stored = new Authentication(Storage());
            Assert.Equal("U1001", stored.UserId);
            Assert.True(stored.IsLoggedIn && !stored.IsTempToken && !stored.IsSideDoorUser);
            // The request takes the rebuilt Authentication as provider, so the token it sends is
            // the one read back from the table.
            var info = await new RequestGetEnumeratorInfo().DoRequestAsync(_rest, _settings.ApiEndpoint, stored);
            Assert.True(info.IsSuccess());
            Assert.Equal("amina@example.org", info.Email);
            Assert.Equal("Advanced", info.AppLanguages.First(l => l.LangCode == "en").LanguageSkills["Speak"]);
            Assert.Equal(2, info.DisplayPrecisionPoints["KES"]);

            // The password re-check before a cash-out compares a new login's token with the stored one.
            var again = await method.Authenticate(Keys("amina@example.org", "amina-pass-1"));
            // A second login of the same account is expected to return the identical token.
            Assert.Equal(stored.Token, again.Token);

            // ClearAllData removes both the user id and the token: fresh instances read back a
            // logged-out session with a null user id.
            stored.ClearAllData();
            Assert.False(new Authentication(Storage()).IsLoggedIn);
            Assert.Null(new Authentication(Storage()).UserId);
        }

        [Fact]
        public async Task SideDoorGivesTheInterviewersSessionOnlyToSupervisors()
        {
            var method = new AuthenticationMethodSideDoorEmail(_rest, _settings);

            // Keys is copied into a new dictionary so the side-door key can be added. A
            // non-supervisor naming another account is refused.
            var refused = await method.Authenticate(new Dictionary<string, string>(Keys("amina@example.org", "amina-pass-1"))
            {
                [AuthenticationMethodSideDoorEmail.BackdoorEmail] = "brian@example.org"
            });
            Assert.Equal(AuthenticationResponseCode.AuthFailure, refused.ResponseCode);

            // Supervisor credentials plus a target account give the target's session, so the user
            // id is the one the password test logs in as.
            var allowed = await method.Authenticate(new Dictionary<string, string>(Keys("brian@example.org", "brian-pass-2"))
            {
                [AuthenticationMethodSideDoorEmail.BackdoorEmail] = "amina@example.org"
            });
            Assert.Equal(AuthenticationResponseCode.Success, allowed.ResponseCode);
            Assert.Equal("U1001", allowed.UserId);

            // The mark (which skips the password re-check before a cash-out) ends with the session's token.
            _auth.SetToken(allowed.Token);
            _auth.SetSideDoorUser("brian@example.org");
            // Each check builds a new Authentication, so the flag is read from the table rather
            // than from _auth's memory.
            Assert.True(new Authentication(Storage()).IsSideDoorUser);
            _auth.ClearToken();
            Assert.False(new Authentication(Storage()).IsSideDoorUser);
        }

        [Fact]
        public async Task ConfirmationCodeSetsThePassword()
        {
            // The fixture keeps the code the server issued, so the test can read it instead of
            // receiving an e-mail.
            var sent = await new RequestConfirmationCode().DoRequestAsync(
                new RequestConfirmationCode.RequestData { Email = "chloe@example.org" }, _rest, _settings.ApiEndpoint, _settings.AuthProvider);
            Assert.True(sent.IsSuccess());
            var code = _server.ConfirmationCode("chloe@example.org");

            // The wrong code is always different from the real one: 111111 when the real code is
            // 000000, otherwise 000000.
            var badCode = await Update(code == "000000" ? "111111" : "000000");
            Assert.Equal(400, badCode.HttpCode);
            Assert.Equal("Invalid ConfirmationCode", badCode.Message);

            var set = await Update(code);
            Assert.True(set.IsSuccess());
            // Setting the password also answers the account's user id and a new session token.
            Assert.Equal("U1003", set.UserId);
            Assert.False(string.IsNullOrEmpty(set.SessionToken));

            // A login with the new password proves the server stored it.
            var login = await new AuthenticationMethodEmail(_rest, _settings).Authenticate(Keys("chloe@example.org", "chloe-new-pass!"));
            Assert.Equal(AuthenticationResponseCode.Success, login.ResponseCode);
        }

        private Task<ResponseUpdatePassword> Update(string code) =>
            new RequestUpdatePassword().DoRequestAsync(
                new RequestUpdatePassword.RequestData { Email = "chloe@example.org", ConfirmationCode = code, Password = "chloe-new-pass!" },
                _rest, _settings.ApiEndpoint, _settings.AuthProvider);

        /// <summary>
        /// Keys uses the login method's own key names, so the dictionary matches what Authenticate
        /// reads.
        /// </summary>
        private static Dictionary<string, string> Keys(string email, string password) => new Dictionary<string, string>
        {
            [AuthenticationMethodEmail.EmailKey] = email,
            [AuthenticationMethodEmail.PasswordKey] = password
        };

        /// <summary>Removes the database folder.</summary>
        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// A minimal INetworkSettings: Token reads AuthProvider on every access so it follows login
        /// and logout, and ApplicationKey and UserId stay null.
        /// </summary>
        private class Settings : INetworkSettings
        {
            public string ApiEndpoint { get; set; }
            public string gRPCEndpoint { get; set; }
            public IAuthenticationProvider AuthProvider { get; set; }
            public string ApplicationKey => null;
            public string Token => AuthProvider.Token;
            public string UserId => null;
        }
    }
}
