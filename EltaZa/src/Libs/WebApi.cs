/*
 * Wraps a remote form-posting API. Every public call names a controller/action and its fields and
 * goes through Post. Post builds the form body, sends it with a timeout of 20, logs and swallows
 * any exception, and unpacks the JSON reply. Get deserializes the reply's Data into the requested
 * type, while Do reports only the Success flag and Message. The base URL is read from the WebApi
 * application setting on every call.
 */
using DRATEREX.Model;
using Dos.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace EltaZa.Libs
{
    /// <summary>
    /// 云端接口: each call posts form data to the WebApi setting + "controller/action" and reads the
    /// reply {"Success":bool,"Message":string,"Data":...}. A failed request gives null, false or an
    /// empty list.
    /// </summary>
    public class WebApi
    {
        #region Post
        /// <summary>
        /// 发送表单并读取回复; the reply's Data, or null when the request fails
        /// </summary>
        private static JToken Post(string action, out bool success, out string message, params string[] fields)
        {
            // The outputs are reset first, so a request that yields no stream leaves success false
            // and message null.
            success = false;
            message = null;
            // Values are URL-escaped and null is sent as empty, but names go as given. An odd
            // field count drops the last name. Example: userName, 'a b' becomes userName=a%20b.
            HttpParam parm = new HttpParam();
            parm.Method = "POST";
            parm.TimeOut = 20;
            parm.ParamType = EnumTypeHelper.HttpParamType.FormData;
            // fields holds name, value pairs.
            parm.PostParam = string.Join("&", Enumerable.Range(0, fields.Length / 2)
                .Select(i => fields[2 * i] + "=" + Uri.EscapeDataString(fields[2 * i + 1] ?? "")));
            parm.Url = ConfigurationManager.AppSettings["WebApi"] + action;
            try
            {
                Stream stream = HttpHelper.RequestStream(parm);
                if (stream == null)
                    return null;
                using (StreamReader reader = new StreamReader(stream))
                {
                    // The reply must be a JSON object; anything else throws, is logged below and
                    // gives null.
                    JObject reply = JObject.Parse(reader.ReadToEnd());
                    success = reply.Value<bool>("Success");
                    message = reply.Value<string>("Message");
                    JToken data = reply["Data"];
                    // A missing or JSON-null Data gives null, the same as a failed request, so
                    // this value alone does not tell the two apart.
                    return data == null || data.Type == JTokenType.Null ? null : data;
                }
            }
            catch (Exception e)
            {
                LogHelper.Error(parm.Url, "WebApi", e);
                return null;
            }
        }

        private static T Get<T>(string action, params string[] fields) where T : class
        {
            // Success is discarded, so a reply with Success false that still carries Data is
            // deserialized.
            return Post(action, out bool success, out string message, fields)?.ToObject<T>();
        }

        private static bool Do(string action, out string message, params string[] fields)
        {
            Post(action, out bool success, out message, fields);
            // Any Data in the reply is ignored.
            return success;
        }
        #endregion

        #region User
        public static SYS_User Login(string userName, string password)
        {
            return Get<SYS_User>("user/Login", "userName", userName, "password", password);
        }

        public static bool RegistUser(string userName, string password, string phone, out string error)
        {
            return Do("user/RegistUser", out error, "userName", userName, "password", password, "phone", phone);
        }

        public static SYS_User GetSYS_User(string userId)
        {
            return Get<SYS_User>("user/GetSYS_User", "userId", userId);
        }
        #endregion

        #region Equipment
        public static List<CustomerEquipment> GetUserEquipments(string userId)
        {
            // A failed request or empty Data gives an empty list, not null, unlike
            // GetAnalyseDatas.
            return Get<List<CustomerEquipment>>("equipment/GetUserEquipments", "userId", userId) ?? new List<CustomerEquipment>();
        }

        public static Equipment GetEquipment(string where)
        {
            return Get<Equipment>("equipment/GetEquipment", "where", where);
        }

        public static bool BindUserEquip(string userId, string sn, out string msg)
        {
            return Do("equipment/BindUserEquip", out msg, "userId", userId, "sn", sn);
        }

        public static bool UpdateEquipment(string equipmentId, string sn, out string msg)
        {
            return Do("equipment/UpdateEquipment", out msg, "equipmentId", equipmentId, "sn", sn);
        }

        public static bool DeleteUserEquip(string customerId, string equipmentId)
        {
            // The reply's message is dropped, and only the Success flag reaches the caller.
            return Do("equipment/DeleteUserEquip", out string msg, "customerId", customerId, "equipmentId", equipmentId);
        }
        #endregion

        #region AnalyseData
        public static List<AnalyseData> GetAnalyseDatas(string condition)
        {
            return Get<List<AnalyseData>>("equipment/GetAnalyseDatas", "condition", condition);
        }

        public static AnalyseData GetAnalyseDataInfo(string analyseId)
        {
            return Get<AnalyseData>("equipment/GetAnalyseDataInfo", "analyseId", analyseId);
        }

        /// <summary>
        /// 按条件取一条记录; the table is typeof(T).Name
        /// </summary>
        public static T GetModel<T>(string where) where T : class
        {
            // The table is the type's simple name, so the class name must match the server-side
            // table.
            return Get<T>("wpf/GetModel", "table", typeof(T).Name, "where", where);
        }
        #endregion
    }
}
