/*
 * Keeps the login credentials in a process-wide singleton backed by the registry. Instance creates
 * the model lazily, CreateFromRegistry fills it from the registry at most once, and SaveToRegistry
 * writes the current values back. A password set through the Password setter is held as UTF-16
 * bytes, padded to a multiple of 16 and encrypted in place with the SameLogon scope, and both the
 * getter and SaveToRegistry decrypt a copy. The Username and userID setters write through to the
 * registry at once, while the password reaches it only through SaveToRegistry.
 */
using System;
using SOLRIFENEndpoints.SOLRIFEN.Login.interfaces;
using System.Security.Cryptography;
using System.Text;

namespace SOLRIFENEndpoints.SOLRIFEN.Login
{
    #region Events
    /// <summary>
    /// Carries the id of the user whose login succeeded; ILoginViewModel raises LoginSuccessful
    /// with it.
    /// </summary>
    public class LoginEventArgs : EventArgs
    {
        public string UserId { get; set; }
    }
    #endregion Events

    #region Model
    public class LoginModel : ILoginModel
    {
        #region Fields
        /// <summary>
        /// Lazy&lt;T&gt; builds the one instance on first access to Instance, and the private
        /// constructor stops any other instance being made.
        /// </summary>
        private static readonly Lazy<ILoginModel> lazyLoginModel = new Lazy<ILoginModel>(() => new LoginModel());

        /// <summary>
        /// Set in the finally block of ReadInputFromRegistry, so a read that threw is not retried
        /// on later calls.
        /// </summary>
        private bool _hasReadFromRegistry;
        private string _username;
        /// <summary>
        /// Password bytes kept encrypted in place; see the Password setter for the encoding and
        /// padding.
        /// </summary>
        private byte[] _password;
        private string _userID;
        #endregion Fields

        #region Constructor
        private LoginModel()
        {
        }
        #endregion Constructor

        #region Public methods
        /// <summary>
        /// Loads the username, password and user id from the registry once per instance; later
        /// calls return at once.
        /// </summary>
        public void ReadInputFromRegistry()
        {
            try
            {
                // Prevent from having to read the username from the registry multiple times.
                if (_hasReadFromRegistry) return;

                this._username = RegistryAccessor.ReadFromRegistry(SOLRIFENSecurityManager.UserKey);

                this._password = SOLRIFENSecurityManager.ReadPassFromRegistry();
                this._userID = RegistryAccessor.ReadFromRegistry("UserID");

                //if we read from the registry, encrypt it in memory
                if (this._password != null && (!String.IsNullOrWhiteSpace(Encoding.UTF8.GetString(_password))))
                {
                    SOLRIFENSecurityManager.EncryptInMemoryData(this._password, System.Security.Cryptography.MemoryProtectionScope.SameLogon);
                }
            }
            catch
            {
                // The bare rethrow keeps the original stack trace, and the finally block still
                // marks the read as done.
                throw;
            }
            finally
            {
                _hasReadFromRegistry = true;
            }
        }
        #endregion Public methods

        #region ILoginModel Implementation
        public static ILoginModel Instance
        {
            get { return LoginModel.lazyLoginModel.Value; }
        }

        public string Username
        {
            get
            {
                return this._username;
            }
            set
            {
                this._username = value;

                // A null or empty username removes the stored registry value instead of writing an
                // empty one.
                if (String.IsNullOrEmpty(this._username)) RegistryAccessor.RemoveFromRegistry(SOLRIFENSecurityManager.UserKey);
                else RegistryAccessor.WriteToRegistry(SOLRIFENSecurityManager.UserKey, this._username);
            }
        }

        public string userID
        {
            get
            {
                return this._userID;
            }
            set
            {
                this._userID = value;

                // Same write-through rule as Username, using the "UserID" registry value.
                if (String.IsNullOrEmpty(this._userID)) RegistryAccessor.RemoveFromRegistry("UserID");
                else RegistryAccessor.WriteToRegistry("UserID", this._userID);
            }
        }

        public string Password
        {
            get
            {
                // Both a null and an empty array come back as null.
                if (this._password == null)
                    return null;

                if (this._password.Length == 0)
                    return null;

                // Need to create a copy of the password in memory that can be decrypted, rather than 
                // overwriting the password currently stored in memory (causes issues with encryption).
                byte[] copiedPw = new byte[this._password.Length];
                this._password.CopyTo(copiedPw, 0);

                SOLRIFENSecurityManager.DecryptInMemoryData(copiedPw, System.Security.Cryptography.MemoryProtectionScope.SameLogon);

                // The setter stores UTF-16 bytes padded with zeros, so trimming trailing NUL
                // characters recovers the text. For example, "abc" becomes 6 bytes padded to 16,
                // which decode to "abc" followed by five NULs.
                return System.Text.Encoding.Unicode.GetString(copiedPw).TrimEnd('\0');
            }

            set
            {
                // A null, empty or whitespace-only value clears the in-memory password; the
                // registry is untouched until SaveToRegistry.
                if (String.IsNullOrWhiteSpace(value))
                {
                    this._password = null;
                    return;
                }

                this._password = Encoding.Unicode.GetBytes(value);

                // For example, an 11-character password is 22 bytes, which are padded to 32 before
                // encryption.
                LoginModel.PadToMultipleOf(ref this._password, 16);
                SOLRIFENSecurityManager.EncryptInMemoryData(this._password, System.Security.Cryptography.MemoryProtectionScope.SameLogon);
            }
        }

        public void SaveToRegistry()
        {
            // With no password, the stored password is removed and the method returns here; the
            // username and user id were already written through by their setters.
            if (this._password == null)
            {
                RegistryAccessor.RemoveFromRegistry(SOLRIFENSecurityManager.PasswordKey);
                return;
            }
            else
            {
                //copy the pw from memory and decrypt it for storage in the registry
                byte[] copiedPw = new byte[this._password.Length];
                this._password.CopyTo(copiedPw, 0);

                SOLRIFENSecurityManager.DecryptInMemoryData(copiedPw, System.Security.Cryptography.MemoryProtectionScope.SameLogon);

                // The registry receives the decrypted bytes, including any zero padding.
                SOLRIFENSecurityManager.WritePassToRegistry(copiedPw);
            }

            if (String.IsNullOrEmpty(this._username)) RegistryAccessor.RemoveFromRegistry(SOLRIFENSecurityManager.UserKey);
            else RegistryAccessor.WriteToRegistry(SOLRIFENSecurityManager.UserKey, this._username);

            if (String.IsNullOrEmpty(this._userID)) RegistryAccessor.RemoveFromRegistry("UserID");
            else RegistryAccessor.WriteToRegistry("UserID", this._userID);
        }
        #endregion ILoginModel Implementation

        /// <summary>
        /// Returns the singleton whether or not the read succeeded. Because the read marks itself
        /// done in its finally block, a failed first read leaves the fields as they stood when it
        /// threw.
        /// </summary>
        public static ILoginModel CreateFromRegistry()
        {
            ILoginModel model = LoginModel.Instance;
            try
            {
                model.ReadInputFromRegistry();
            }
            catch
            {
                // We can safely ignore any errors here, because the basic goal is to 
                // populate the username and password fields in the login, using the registry.
                return model;
            }
            return model;
        }

        #region Private Helper Methods
        private static void PadToMultipleOf(ref byte[] src, int pad)
        {
            // Rounds the length up to the next multiple of pad, so 16 stays 16 and 17 becomes 32;
            // Array.Resize fills the new bytes with zeros and replaces the array, hence the ref
            // parameter.
            int len = (src.Length + pad - 1) / pad * pad;
            Array.Resize<byte>(ref src, len);
        }
        #endregion Private Helper Methods



    }
    #endregion Model
}
