/*
 * Declares an API controller with no actions, so it exposes no endpoints.
 */
using System.Net.Http;
using System.Web.Http;

namespace WelveNix.WebAPI.Controllers
{
    public class ValuesController : ApiController
    {

    }
}
