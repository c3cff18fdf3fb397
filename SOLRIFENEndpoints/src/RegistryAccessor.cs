/*
 * Reads, writes and deletes string values under one fixed per-user registry key, each inside
 * KeyLock, so a thread holding that lock cannot close a handle to the key in the middle. All three
 * methods swallow errors: a missing key or a failure gives null from a read and false from a write
 * or delete. The response classes below describe a JSON envelope with optional data and a
 * structured error. They only hold properties, apart from turning the error code into an
 * HttpStatusCode.
 */
using System;
using System.Collections.Generic;

namespace SOLRIFENEndpoints
{
    public class RegistryAccessor
    {
        /// <summary>
        /// Relative to HKEY_CURRENT_USER, so each user account keeps its own values.
        /// </summary>
        private const string _subKey = @"SOFTWARE\CyvaVio\SOLRIFEN\PrintDriver";

        private static Microsoft.Win32.RegistryKey _baseRegistryKey
        {
            get { return Microsoft.Win32.Registry.CurrentUser; }
        }

        public static string RootRegistryKey => _subKey;

        /// <summary>
        /// Held from opening a key here to closing it, and by RegistryChangeWatcher to close its key:
        /// Mono keeps one value table per key and drops it when any handle to the key closes, so a
        /// close on another thread could otherwise make a read come back empty.
        /// </summary>
        internal static readonly object KeyLock = new object();

        public static string ReadFromRegistry(string keyName)
        {
            lock (KeyLock)
            using (Microsoft.Win32.RegistryKey key = _baseRegistryKey.OpenSubKey(RootRegistryKey))
            {
                if (key == null)
                    return null;
                try
                {
                    // The name is upper-cased before the lookup. GetValue returns null for a
                    // missing value, and a value of another type fails the cast, which is caught
                    // and also returns null.
                    return (string)key.GetValue(keyName.ToUpper());
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public static bool WriteToRegistry(string keyName, object value)
        {
            try
            {
                lock (KeyLock)
                using (Microsoft.Win32.RegistryKey key = _baseRegistryKey.CreateSubKey(RootRegistryKey))
                {
                    if (key == null)
                        return false;

                    key.SetValue(keyName, value, Microsoft.Win32.RegistryValueKind.String);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool RemoveFromRegistry(string keyName)
        {
            try
            {
                lock (KeyLock)
                using (Microsoft.Win32.RegistryKey selectedKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(_subKey, true))
                {
                    if (selectedKey == null)
                        return false;

                    selectedKey.DeleteValue(keyName);

                    return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

                return false;
            }
        }
    }

    public class StorageResponse
    {
        public string ApiVersion { get; set; }
        public string Context { get; set; }
        public string Id { get; set; }
        public object Data { get; set; }
        public StorageResponseError Error { get; set; }
    }

    public class StorageResponseError
    {
        public int Code { get; set; }
        /// <summary>
        /// Casts the raw number, so 404 becomes HttpStatusCode.NotFound; any int converts, even one
        /// with no named member.
        /// </summary>
        public System.Net.HttpStatusCode CodeAsHttpStatusCode() => (System.Net.HttpStatusCode)Code;
        public string Domain { get; set; }
        public string Message { get; set; }
        public IList<StorageResponseErrorDetails> Errors { get; set; }
    }

    public class StorageResponseErrorDetails
    {
        public string Domain { get; set; }
        public string Reason { get; set; }
        public string Message { get; set; }
        public string LocationType { get; set; }
        public string Location { get; set; }
    }
}
