using System;
using GarmeRia.KeyValueStorage.Common;
using GarmeRia.Network.Common.Models;

namespace GarmeRia.Package.Authentication
{
    /// <summary>
    /// Holds the session token and user id, read lazily from key-value storage and cached in
    /// memory; the setters write storage first and then the cache.
    /// </summary>
    public class Authentication : IAuthenticationProvider
    {
        private IKeyValueStorage _keyValueStorage;

        private string _token;
        private string _userId;

        private static readonly string TOKEN_KEY = "token";
        private static readonly string USERID_KEY = "userId";
        private static readonly string SIDE_DOOR_USER_KEY = "sideDoorUser";

        public bool IsLoggedIn
        {
            get { return !string.IsNullOrWhiteSpace(Token); }
        }

        /// <summary>
        /// A token with no user id counts as a temporary token; a blank or whitespace token makes
        /// both this and IsLoggedIn false.
        /// </summary>
        public bool IsTempToken
        {
            get { return !string.IsNullOrWhiteSpace(Token) && string.IsNullOrWhiteSpace(UserId); }
        }

        /// <summary>
        /// True when support staff logged in on behalf of the user (see <see cref="SetSideDoorUser"/>).
        /// </summary>
        public bool IsSideDoorUser
        {
            get { return !string.IsNullOrWhiteSpace(_keyValueStorage.GetString(SIDE_DOOR_USER_KEY)); }
        }

        public string Token
        {
            get
            {
                // A null cache means not yet read, so an absent stored value is re-read on every
                // access until a value is cached.
                if (_token == null)
                {
                    _token = _keyValueStorage.GetString(TOKEN_KEY);
                }
                
                return _token;
            }
        }

        public string UserId
        {
            get
            {
                if (_userId == null)
                {
                    _userId = _keyValueStorage.GetString(USERID_KEY);
                }
                
                return _userId;
            }
        }

        public Authentication(IKeyValueStorage keyValueStorage)
        {
            _keyValueStorage = keyValueStorage ?? throw new ArgumentNullException();
        }

        public void ClearToken()
        {
            // Clearing the cache as well as storage keeps the next read from returning the old
            // token.
            _token = null;
            _keyValueStorage.ClearKey(TOKEN_KEY);
            // The side-door mark belongs to the session, so it goes with the token.
            _keyValueStorage.ClearKey(SIDE_DOOR_USER_KEY);
        }

        public void SetToken(string token)
        {
            _keyValueStorage.PutString(TOKEN_KEY, token);
            _token = token;
        }

        public void ClearUserId()
        {
            _userId = null;
            _keyValueStorage.ClearKey(USERID_KEY);
        }

        public void SetUserId(string userId)
        {
            _keyValueStorage.PutString(USERID_KEY, userId);
            _userId = userId;
        }

        /// <summary>
        /// Marks the session as a side-door login by the staff member with this e-mail.
        /// </summary>
        public void SetSideDoorUser(string email)
        {
            _keyValueStorage.PutString(SIDE_DOOR_USER_KEY, email);
        }

        /// <summary>
        /// Clears everything stored for the user: token, user id and the side-door mark.
        /// </summary>
        public void ClearAllData()
        {
            ClearToken();
            ClearUserId();
        }
    }
}
