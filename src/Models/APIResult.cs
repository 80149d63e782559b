/*
 * Wraps a success flag, the message enum's name, a status and a payload in a ResultData envelope,
 * and returns it either as JSON text or as the object itself.
 */
using EMSPR.Common.Json;
using EMSPR.Model;
using EMSPR.Model.Enum;
using System.Web;

namespace SPR.WebAPI.Models
{
    public static class APIResult
    {
        public static string ResponseJson(bool success, Enum_Message message, Enum_HttpStatus status, object date = null)
        {
           // The mate = { ... } initializer sets properties on the mate object that ResultData
           // already holds instead of creating a new one. This overload also passes "yyyy-MM-dd"
           // to Json.ToJson, which ResponseJsonDatetime omits.
           return  Json.ToJson(new ResultData() { mate = { success = success, message = message.ToString(), status=status}, data = date }, "yyyy-MM-dd");
        }

        public static string ResponseJson<T>(bool success, Enum_Message code, Enum_HttpStatus msg, T result)
        {
            // Boxes result and forwards it; the parameters named code and msg carry the message
            // and the status.
            return ResponseJson(success, code, msg, (object)result);
        }

        public static string ResponseJsonDatetime(bool success, Enum_Message message, Enum_HttpStatus status, object date)
        {
            return Json.ToJson(new ResultData() { mate = { success = success, message = message.ToString(), status = status }, data = date });
        }

        public static ResultData ResponseData(bool success, Enum_Message message, Enum_HttpStatus status, object date)
        {
            return new ResultData() { mate = { success = success, message = message.ToString(), status = status }, data = date };
        }
    }
}
