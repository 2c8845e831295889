using Newtonsoft.Json;

namespace TelmeVia.Helpers
{
    public static class JsonExtensions
    {
        /// <summary>
        /// Serialises a request body with its members' names as declared.
        /// </summary>
        public static string ToJson(this object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
