// Stand-in for the FullSerializer library's JSON entry point; the work is handed on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace FullSerializer
{
    public static class Json
    {
        public static T Deserialize<T>(string json, JsonSerializerSettings settings)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }
    }
}
