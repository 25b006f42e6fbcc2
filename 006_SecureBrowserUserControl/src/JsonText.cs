/*
 * Converts between JSON text and objects with DataContractJsonSerializer, always going through
 * UTF-8 bytes in a memory stream. A new serializer is created for each call.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// JSON の読み書き（DataContractJsonSerializer）
    /// </summary>
    internal static class JsonText
    {
        /// <summary>
        /// JSON を T に読み込む。空文字列と null は null を返す。
        /// </summary>
        public static T FromJson<T>(string json) where T : class
        {
            // The literal text null is treated like empty input, so FromJson returns null without
            // running the serializer.
            if (string.IsNullOrEmpty(json) || json == "null")
            {
                return null;
            }
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return new DataContractJsonSerializer(typeof(T)).ReadObject(ms) as T;
            }
        }

        public static string ToJson<T>(T value)
        {
            using (var ms = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(ms, value);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
