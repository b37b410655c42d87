/*
 * Holds a handler's reply as named entries in one dictionary: state, msg, rows, data and total are
 * typed views over keys of those names, and the indexer reaches any other key. Only keys that were
 * set exist, so ToJson writes just those, with dates as yyyy-MM-dd HH:mm:ss.
 */
using System.Collections.Generic;
using BraraVik.Json;
using BraraVik;
using System.Collections;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace BraraVik
{
    /// <summary>
    /// 返回状态类
    /// </summary>
    /// <typeparam name="T">数据集类型</typeparam>
    public class HandlerResult<T> 
    {
        /// <summary>
        /// Reading an absent key here throws KeyNotFoundException, while the named properties go
        /// through GetValueFromList and get null instead.
        /// </summary>
        public object this[string index]
        {
            get { return list[index]; }
            set { list[index] = value; }
        }

        public bool ContainsKey(string index)
        {
            return list.ContainsKey(index);
        }
        /// <summary>
        /// 状态1成功-1失败
        /// </summary>
        public int state { get { return GetValueFromList("state") == null ? 0 : (int)GetValueFromList("state"); } set { list["state"] = value; } }
        /// <summary>
        /// 消息
        /// </summary>
        public string msg { get { return (string)GetValueFromList("msg"); } set { list["msg"] = value; } }

        /// <summary>
        /// 返回数据源
        /// </summary>
        public IList<T> rows { get { return GetValueFromList("rows") as IList<T>; } set { list["rows"] = value; } }

        /// <summary>
        /// 返回数据源
        /// </summary>
        public object data { get { return GetValueFromList("data"); } set { list["data"] = value; } }

        /// <summary>
        /// 记录总数
        /// </summary>
        public int total { get { return GetValueFromList("total") == null ? 0 : (int)GetValueFromList("total"); } set { list["total"] = value; } }

        /// <summary>
        /// Backing store for every property and the indexer; this dictionary is what ToJson
        /// serializes.
        /// </summary>
        Dictionary<string, object> list = new Dictionary<string, object>();

        /// <summary>
        /// 转换为JSON
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            IsoDateTimeConverter timeFormat = new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" };
            return JsonHelper.SerializeToString(list, Formatting.Indented, timeFormat);
        }

        /// <summary>
        /// 转换为XML
        /// </summary>
        /// <returns></returns>
        public string ToXml()
        {
            return XMLHelper.SerializeToString(this);
        }

        /// <summary>
        /// Returns null for a missing key, which the state and total getters turn into 0.
        /// </summary>
        private object GetValueFromList(string key)
        {
            object value =  null;
            if (list.ContainsKey(key))
            {
                value = list[key];
            }
            return value;
        }

        public static HandlerResult<T> FromJson(string str){ 

            return JsonHelper.DeserializeFromString<HandlerResult<T>>(str);
        }

        public static HandlerResult<T> FromXml(string str)
        {
            return XMLHelper.DeserializeFromString<HandlerResult<T>>(str);
        }

    }       

    
}
