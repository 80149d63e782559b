/*
 * Turns objects into JSON text with Json.NET's default settings, or with every date written in the
 * given format through an IsoDateTimeConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace EMSPR.Common.Json
{
    /// <summary>
    /// Serializes the API's answers.
    /// </summary>
    public static class Json
    {
        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static string ToJson(object obj, string dateFormat)
        {
            return JsonConvert.SerializeObject(obj, new IsoDateTimeConverter { DateTimeFormat = dateFormat });
        }
    }
}
