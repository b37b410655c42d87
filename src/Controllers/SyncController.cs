/*
 * Exposes one POST action that returns the sign value of a dynamically bound request body,
 * appended to a short fixed prefix.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using Newtonsoft.Json;
using WelveNix.DBModel.Logs;

namespace WelveNix.WebAPI.Controllers
{
    public class SyncController : ApiController
    {
        [HttpPost]
        public string test(dynamic args)
        {
            return "  :"+args.sign;

        }

    }
}
