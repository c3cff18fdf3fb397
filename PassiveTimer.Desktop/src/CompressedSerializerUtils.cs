using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace PassiveTimer.Desktop
{
  /// <summary>
  /// The order is JSON, gzip, per-user protection, then Base64, and DeserializeProtected reverses
  /// it. Data written by one Windows user cannot be read by another.
  /// </summary>
  public class CompressedSerializerUtils
  {
    /// <summary>
    /// Serializes the object to compressed JSON, protects it for the current user and Base64 encodes the result.
    /// </summary>
    public static string SerializeProtected(object data)
    {
      if(data == null)
        return null;
      var bytes = SerializeBytes(data);
      var protectedBytes = ProtectedData.Protect(bytes, null, DataProtectionScope.CurrentUser);
      return Convert.ToBase64String(protectedBytes);
    }

    public static T DeserializeProtected<T>(string base64String)
    {
      // Null or empty input gives default(T) rather than an error.
      if(string.IsNullOrEmpty(base64String))
        return default(T);

      var bytes = Convert.FromBase64String(base64String);
      var unProtectedBytes = ProtectedData.Unprotect(bytes, null, DataProtectionScope.CurrentUser);
      return DeserializeBytes<T>(unProtectedBytes);
    }

  public static byte[] SerializeBytes(object obj)
    {
      if(obj == null)
        return null;

      var serializer = new JsonSerializer();
      var memoryStream = new MemoryStream();
      using(var gzipStream = new GZipStream(memoryStream, CompressionMode.Compress))
      using(var writer = new StreamWriter(gzipStream))
      using(JsonWriter jsonWriter = new JsonTextWriter(writer))
      {
        serializer.Serialize(jsonWriter, obj);
      }
      // ToArray is read only after the gzip stream is disposed, because disposing writes the final
      // compressed block. ToArray still works on a closed MemoryStream.
      return memoryStream.ToArray();
    }

    public static T DeserializeBytes<T>(byte[] bytes)
    {
      var serializer = new JsonSerializer();
      using(var gzipStream = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
      using(var reader = new StreamReader(gzipStream))
      using(JsonReader jsonReader = new JsonTextReader(reader))
        return serializer.Deserialize<T>(jsonReader);
    }
  }
}
