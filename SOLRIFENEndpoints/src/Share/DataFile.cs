/*
 * Keeps one JSON-serialized object of type T in a file, optionally AES-encrypted behind a
 * plain-text marker, and writes the whole file back on Save. Each constructor loads Data through
 * ReadData and falls back to a new T when loading yields nothing. The exclusive-access
 * constructors can keep a FileShare.None stream open so later saves reuse it, while the
 * shared-read constructor releases the file and Save reopens the path exclusively. ReadData and
 * Save(Stream) share the EncryptData and IsEncrypted flags: reading detects the marker, and saving
 * records the encryption state it wrote. Sharing violations can be retried with sleeps, other
 * failures are logged rather than thrown, and Dispose releases any held stream and the AES
 * provider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SOLRIFENEndpoints.Share
{
    public class DataFile<T> : IDisposable where T : class, new()
    {
        /// <summary>
        /// Shared by every instance for both reading and writing: null properties are left out of
        /// the JSON and enums are written by name.
        /// </summary>
        private static readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings()
        {
            PreserveReferencesHandling = PreserveReferencesHandling.None,
            NullValueHandling = NullValueHandling.Ignore,
            Converters = new List<JsonConverter> { new StringEnumConverter() }
        };

        private readonly AesCryptoServiceProvider _aesAlg = new AesCryptoServiceProvider();
        private readonly byte[] _key = new byte[16]; // placeholder: supply the real 16-byte key
        private readonly byte[] _iv = new byte[16]; // placeholder: supply the real 16-byte IV
        /// <summary>
        /// Written in plain UTF-8 at the very start of an encrypted file; IsStreamEncrypted
        /// compares the first bytes against it to tell encrypted files from plain JSON.
        /// </summary>
        private readonly byte[] _encryptedDataFileHeader = Encoding.UTF8.GetBytes("Encrypted Data File");

        public string FilePath { get; set; }
        /// <summary>
        /// Set only when a constructor keeps the file locked; Save writes through it instead of
        /// reopening the path, and Dispose releases it.
        /// </summary>
        private Stream FileStream { get; set; }
        /// <summary>
        /// Chosen at construction; when true, Save always writes encrypted output and ReadData
        /// looks for the marker.
        /// </summary>
        private bool EncryptData { get; set; }
        protected T Data { get; set; }
        public bool IsOpen { get; protected set; }

        /// <summary>
        /// Reflects what was last read or written, not the requested mode; a false value while
        /// EncryptData is true makes the constructors rewrite the file encrypted.
        /// </summary>
        public bool IsEncrypted { get; protected set; }

        /// <summary>
        /// Wait retries a sharing violation every 250 ms until the file is free; Exclusive gives up
        /// on the first one.
        /// </summary>
        public enum ExclusiveAccess
        {
            Exclusive,
            Wait
        }


        /// <summary>
        /// Builds a 16-byte value by shifting each byte and placing the results in a fixed shuffled
        /// order: odd indexes are filled from 15 down to 1, then even indexes from 14 down to 0. A
        /// byte landing on an odd index changes by 38 - 6 = +32, one on an even index by 38 - 3 =
        /// +35, both wrapping modulo 256.
        /// </summary>
        private byte[] GetScrambledBytes(byte[] unscrambledBytes)
        {
            byte[] returnBytes = new byte[_key.Length];
            int j = returnBytes.Length - 1;

            foreach (byte b in _key)
            {
                byte scrambledByte = b;
                scrambledByte = (byte)(scrambledByte + 38);    // +38 scrambles the number so the scrambled number doesn't make sense within bounds
                                                               // bytes are 0-255
                scrambledByte = (byte)(scrambledByte - (j % 2 > 0 ? 6 : 3));

                returnBytes[j] = scrambledByte;

                // After index 1 this gives -1, which wraps to 14 so the even slots follow the odd
                // ones.
                j = j - 2;
                // wrap back round so we do all odds first then all evens
                if (j < 0)
                {
                    j = returnBytes.Length - 2;
                }
            }

            return returnBytes;
        }

        /// <summary>
        /// Must run before any ReadData or Save that encrypts, since GetCryptoStream builds its
        /// transforms from the key and IV set here.
        /// </summary>
        private void InitializeCrypto()
        {
            _aesAlg.Key = this.GetScrambledBytes(_key);
            _aesAlg.IV = this.GetScrambledBytes(_iv);
        }

        /// <summary>
        /// Loads the file under shared read access and releases it right away, so this instance
        /// holds no lock; Save later reopens the path on its own.
        /// </summary>
        public DataFile(string filepath, bool encryptData = false)
        {
            FilePath = filepath;
            EncryptData = encryptData;
            if (EncryptData)
            {
                InitializeCrypto();
            }

            // Only a sharing violation loops back; success, a missing file and other errors all
            // fall through to the break.
            while (true)
            {
                try
                {
                    using (var readStream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        Data = ReadData(readStream);
                    }
                    // Set before Save, which returns false without writing while IsOpen is false.
                    IsOpen = true;
                    if (EncryptData && !IsEncrypted)
                    {
                        // File might not have been encrypted already.  If so, save the data encrypted. 
                        Save();
                    }
                }
                catch (FileNotFoundException)
                {
                    // A missing file still counts as open, so the first Save creates it with the
                    // default data.
                    IsOpen = true;
                }
                catch (IOException ex) when (ex.HResult == -2147024864) // 0x80070020
                {// sharing violation, wait until the other opener lets go
                    Log.Instance.WriteWithMethodName("Unable to open file " + FilePath + " for reading with exception: " + ex.Message + " Will try again in 100ms");
                    Thread.Sleep(100);
                    continue;
                }
                catch (Exception ex)
                {
                    Log.Instance.WriteWithMethodName("Unable to open " + FilePath + " with exception: " + ex.Message);
                }

                break;
            }

            // Data is still null after a logged error or a missing file, so a fresh instance keeps
            // callers from ever seeing null.
            if (Data == null)
            {
                Data = Activator.CreateInstance<T>();
            }
        }

        /// <summary>
        /// Opens the file with FileShare.None and keeps the stream for the instance's lifetime, so
        /// no other opener can read or write it until Dispose.
        /// </summary>
        public DataFile(string filepath, ExclusiveAccess access, bool encryptData = false)
        {
            FilePath = filepath;
            EncryptData = encryptData;
            if (EncryptData)
            {
                InitializeCrypto();
            }

            while (true)
            {
                try
                {
                    // OpenOrCreate makes an empty file when none exists; ReadData then reads empty
                    // text, deserializes null and substitutes a new T.
                    FileStream = new FileStream(FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    Data = ReadData(FileStream);
                    // Rewinds the held stream after reading, leaving it at the start for the next
                    // write.
                    FileStream.Seek(0, SeekOrigin.Begin);
                    IsOpen = true;
                    if (EncryptData && !IsEncrypted)
                    {
                        // File might not have been encrypted already.  If so, save the data encrypted. 
                        Save(FileStream);
                    }
                }
                catch (IOException ex)
                {
                    // Only the sharing-violation code retries, and only in Wait mode; any other IO
                    // error, or Exclusive mode, is logged once and leaves Data to the default
                    // below.
                    if (ExclusiveAccess.Wait == access && ex.HResult == -2147024864) // 0x80070020
                    {// sharing violation, wait for exclusive access
                        Log.Instance.WriteWithMethodName(string.Format("Failed to open file: {0}, exception:{1}, will retry in 250 ms", FilePath, ex.Message));
                        Thread.Sleep(250);
                        continue;
                    }
                    Log.Instance.WriteWithMethodName(string.Format("Failed to open file: {0}, exception:{1}, will not retry", FilePath, ex.Message));
                }
                catch (Exception ex)
                {
                    Log.Instance.WriteWithMethodName("Unable to open " + FilePath + " with exception: " + ex.Message);
                }

                break;
            }

            if (Data == null)
            {
                Data = Activator.CreateInstance<T>();
            }
        }

        /// <summary>
        /// Opens the file for exclusive use, trying again up to maxRetryAttemptsOnLoadFailure times
        /// while another opener holds it; IsOpen tells whether it was had. An application lock file
        /// stays held until Dispose; any other file is released once read.
        /// </summary>
        public DataFile(string filepath, int maxRetryAttemptsOnLoadFailure, bool isApplicationLockFile)
        {
            FilePath = filepath;
            // EncryptData stays false here, so the file is always read as plain JSON. Any
            // IOException is retried while attempt is below the limit: with a limit of 2, attempts
            // 0 and 1 sleep and retry, and a failure on attempt 2 falls to the general handler,
            // three tries in all.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    var stream = new FileStream(FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    Data = ReadData(stream);
                    stream.Seek(0, SeekOrigin.Begin);
                    // Keeping the stream holds the FileShare.None lock for the object's lifetime;
                    // otherwise it is closed here and Save reopens the path.
                    if (isApplicationLockFile) FileStream = stream;
                    else stream.Dispose();
                    IsOpen = true;
                }
                catch (IOException ex) when (attempt < maxRetryAttemptsOnLoadFailure)
                {
                    Log.Instance.WriteWithMethodName(string.Format("Failed to open file: {0}, exception:{1}, will retry in 250 ms", FilePath, ex.Message));
                    Thread.Sleep(250);
                    continue;
                }
                catch (Exception ex)
                {
                    Log.Instance.WriteWithMethodName("Unable to open " + FilePath + " with exception: " + ex.Message);
                }

                break;
            }

            if (Data == null)
            {
                Data = Activator.CreateInstance<T>();
            }
        }

        private CryptoStream GetCryptoStream(Stream stream, CryptoStreamMode mode)
        {
            // Write mode encrypts into the wrapped stream and read mode decrypts from it, both
            // with the key and IV from InitializeCrypto.
            var transform = (mode == CryptoStreamMode.Write) ? _aesAlg.CreateEncryptor() : _aesAlg.CreateDecryptor();
            return new CryptoStream(stream, transform, mode);
        }
        /// <summary>
        /// Returns true only when the full marker sits at the current position, leaving the stream
        /// just past it so decryption starts at the ciphertext; a short read or mismatch rewinds to
        /// the start position so the JSON is read whole.
        /// </summary>
        private bool IsStreamEncrypted(Stream s)
        {
            byte[] headerBytes = new byte[_encryptedDataFileHeader.Length];
            var p = s.Position;
            var result = (s.Read(headerBytes, 0, headerBytes.Length) == headerBytes.Length) &&
                StructuralComparisons.StructuralEqualityComparer.Equals(headerBytes, _encryptedDataFileHeader);

            if (!result)
            {
                // restore the position 
                s.Seek(p, SeekOrigin.Begin);
            }
            return result;
        }
        private T ReadData(Stream s)
        {
            // The marker is looked for only when EncryptData is set; otherwise the stream is read
            // as plain JSON.
            IsEncrypted = EncryptData && IsStreamEncrypted(s);
            // leaveOpen is true so the caller's stream stays usable after the reader closes, which
            // the held FileStream relies on for later saves.
            using (StreamReader sr = new StreamReader(IsEncrypted ? GetCryptoStream(s, CryptoStreamMode.Read) : s, Encoding.UTF8, false, 4096, true))
            {
                // Empty content deserializes to null, so a new T is returned instead.
                return JsonConvert.DeserializeObject<T>(sr.ReadToEndAsync().Result, _jsonSerializerSettings) ?? Activator.CreateInstance<T>();
            }
        }

        ~DataFile()
        {
            Dispose(false);
        }

        private void WriteEncryptedHeader(Stream s)
        {
        }
        /// <summary>
        /// Writes the plain marker first, then the AES output built in memory.
        /// </summary>
        private void WriteDataEncrypted(Stream s, string data)
        {
            s.Write(_encryptedDataFileHeader, 0, _encryptedDataFileHeader.Length);
            using (MemoryStream mem = new MemoryStream())
            {
                using (var cryptoStream = GetCryptoStream(mem, CryptoStreamMode.Write))
                {
                    using (var sw = new StreamWriter(cryptoStream))
                    {
                        sw.Write(data);
                    }
                }
                // Taken after the writer and CryptoStream are disposed, since disposing flushes
                // the final padded block into the memory stream.
                var bytes = mem.ToArray();
                s.Write(bytes, 0, bytes.Length);
            }
        }
        private bool Save(Stream fs)
        {
            if (fs == null)
            {
                return false;
            }
            // Truncating after seeking to the start removes the old bytes, so a shorter new
            // payload leaves no stale tail of the previous content.
            fs.Seek(0, SeekOrigin.Begin);
            fs.SetLength(0);
            string data = JsonConvert.SerializeObject(Data, _jsonSerializerSettings);

            if (EncryptData)
            {
                WriteDataEncrypted(fs, data);
            }
            else
            {
                using (var sw = new StreamWriter(fs, Encoding.UTF8, 4096, true))
                {
                    sw.Write(data);
                }
            }
            // Records that the file now matches the requested mode.
            IsEncrypted = EncryptData;
            return true;
        }

        /// <summary>
        /// Returns false if the file was never opened or the write fails, true once Data has been
        /// written.
        /// </summary>
        protected virtual bool Save()
        {
            if (!IsOpen)
            {
                return false;
            }

            // A held exclusive stream is reused; otherwise the path is opened with FileShare.None
            // just for this write.
            if (FileStream != null)
            {
                return Save(FileStream);
            }

            while (true)
            {
                try
                {
                    // Retries every 100 ms while another opener holds the file; other errors are
                    // logged and end the attempt with false.
                    using (var fs = new FileStream(FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                    {
                        return Save(fs);
                    }
                }
                catch (IOException ex) when (ex.HResult == -2147024864) // 0x80070020
                {// sharing violation, wait until the other opener lets go
                    Log.Instance.WriteWithMethodName("Unable to write to file " + FilePath + " with exception: " + ex.Message + " Will try again in 100ms");
                    Thread.Sleep(100);
                    continue;
                }
                catch (Exception ex)
                {
                    Log.Instance.WriteWithMethodName("Unable to write to file " + FilePath + " with exception: " + ex.Message);
                    break;
                }
            }
            return false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// From the finalizer only the file stream is released; the AES provider is disposed only
        /// on an explicit Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _aesAlg.Dispose();
            }

            if (FileStream == null)
            {
                return;
            }

            FileStream.Dispose();
            // Clearing the reference makes repeated Dispose calls skip the stream, and later Save
            // calls reopen the path instead.
            FileStream = null;
        }
    }
}
