/*
 * Stores a password encrypted with Windows DPAPI (ProtectedData, CurrentUser scope) in the
 * registry, and reads it back. WritePassToRegistry protects the bytes with a fresh 16-byte random
 * entropy from createRandomEntropy. It then saves the protected bytes and the entropy as base64
 * strings under PasswordKey and SaltKey through RegistryAccessor. ReadPassFromRegistry reverses
 * the same steps. A separate pair of methods wraps ProtectedMemory to protect or unprotect a
 * buffer in place.
 */
using System;
using System.Security.Cryptography;
using SOLRIFENEndpoints;

namespace SOLRIFENEndpoints {
    /// <summary>
    /// Stack overflow help:
    /// https://stackoverflow.com/a/21675133
    /// </summary>
    public class SOLRIFENSecurityManager {
        public const string UserKey = "Username";
        public const string SaltKey = "Sodium";
        public const string PasswordKey = "Chloride";

        /// <summary>
        /// Overwrites the buffer in place; decrypt it later with the same scope. ProtectedMemory
        /// also requires a length that is a multiple of 16 bytes.
        /// </summary>
        public static void EncryptInMemoryData(byte[] buffer, MemoryProtectionScope scope) {
            if (buffer == null) {
                throw new ArgumentNullException("buffer");
            }
            if (buffer.Length == 0) {
                throw new ArgumentException("buffer");
            }

            ProtectedMemory.Protect(buffer, scope);

        }

        public static void DecryptInMemoryData(byte[] buffer, MemoryProtectionScope scope) {
            if (buffer == null) {
                throw new ArgumentNullException("buffer");
            }
            if (buffer.Length == 0) {
                throw new ArgumentException("buffer");
            }

            ProtectedMemory.Unprotect(buffer, scope);

        }

        public static void WritePassToRegistry(byte[] pass) {
            // New entropy is drawn on every write, so the salt must be stored together with each
            // new password blob, or the blob cannot be unprotected.
            byte[] salt = createRandomEntropy();
            var passKeyConvert = Convert.ToBase64String(ProtectedData.Protect(pass, salt, DataProtectionScope.CurrentUser));
            RegistryAccessor.WriteToRegistry(SOLRIFENSecurityManager.PasswordKey, passKeyConvert);
            var saltStr = Convert.ToBase64String(salt);
            RegistryAccessor.WriteToRegistry(SOLRIFENSecurityManager.SaltKey, saltStr);
        }

        public static byte[] ReadPassFromRegistry() {
            var passKey = RegistryAccessor.ReadFromRegistry(SOLRIFENSecurityManager.PasswordKey);
            var salt = RegistryAccessor.ReadFromRegistry(SOLRIFENSecurityManager.SaltKey);
            // Only the unprotect step below is caught, so a missing or malformed base64 value
            // still throws here.
            byte[] decryptPassKey = Convert.FromBase64String(passKey);
            byte[] decryptSalt = Convert.FromBase64String(salt);
            byte[] localPass;

            try {
                localPass = ProtectedData.Unprotect(decryptPassKey, decryptSalt, DataProtectionScope.CurrentUser);
            }
            catch {
                // Any unprotect failure, such as mismatched entropy or a different user, yields an
                // empty array; callers must treat length 0 as no password.
                localPass = new byte[0];
            }

            return localPass;
        }

        /// <summary>
        /// Fills 16 bytes from a cryptographic random generator, used as DPAPI optional entropy.
        /// </summary>
        private static byte[] createRandomEntropy() {
            // Create a byte array to hold the random value.
            byte[] entropy = new byte[16];

            // Create a new instance of the RNGCryptoServiceProvider.
            // Fill the array with a random value.
            new RNGCryptoServiceProvider().GetBytes(entropy);

            return entropy;
        }
    }
}
