/*
 * Carries a state, a message and two data slots for JSON replies; OptIn means only the four marked
 * properties are serialized.
 */
using Newtonsoft.Json;
using WelveNix.BLL;
using System.Web;

namespace WelveNix.WebAPI
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JsonResult
    {
        [JsonProperty]
        public int State { get; set; }
        [JsonProperty]
        public string Msg { get; set; }
        [JsonProperty]
        public object Data { get; set; }

        [JsonProperty]
        public object Data2 { get; set; }


        /// <summary>
        /// Starts as a success: state 1 with the success message.
        /// </summary>
        public JsonResult()
        {
            State = 1;
            Msg = "操作成功";
        }
    }

}
