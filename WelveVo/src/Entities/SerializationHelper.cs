using System.Text;
using Newtonsoft.Json;

namespace WelveVo.Entities
{
    /// <summary>
    /// The local tables keep whole view models as UTF-8 JSON in a blob column.
    /// </summary>
    public static class SerializationHelper
    {
        public static byte[] Serialize(object value)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
        }

        public static T Deserialize<T>(this byte[] data)
        {
            return data == null ? default(T) : JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data));
        }
    }
}
