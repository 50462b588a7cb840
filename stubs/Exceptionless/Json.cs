/*
 * Stand-in for the JSON classes the Exceptionless client carries under its own namespace; they
 * hand on to Newtonsoft.Json.
 */
namespace Exceptionless.Json
{
    public static class JsonConvert
    {
        public static string SerializeObject(object value)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(value);
        }

        public static T DeserializeObject<T>(string value)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(value);
        }
    }
}

namespace Exceptionless.Json.Linq
{
    /// <summary>
    /// This JObject offers only Parse and Value around Newtonsoft's JObject, unlike the library's,
    /// which is a full editable JSON object.
    /// </summary>
    public class JObject
    {
        private readonly Newtonsoft.Json.Linq.JObject _inner;

        private JObject(Newtonsoft.Json.Linq.JObject inner)
        {
            _inner = inner;
        }

        public static JObject Parse(string json)
        {
            return new JObject(Newtonsoft.Json.Linq.JObject.Parse(json));
        }

        public T Value<T>(string key)
        {
            var token = _inner[key];
            if (token == null || token.Type == Newtonsoft.Json.Linq.JTokenType.Null)
                return default(T);
            if (typeof(T) == typeof(JObject))
                return (T)(object)new JObject((Newtonsoft.Json.Linq.JObject)token);
            return token.ToObject<T>();
        }
    }
}
