/*
 * Serves the MVC home page by rendering the Index action's default view.
 */
using System.Web.Mvc;

namespace WelveNix.WebAPI.Controllers
{
    public class HomeController : Controller
	{
        public ActionResult Index()
        {
            return View();
        }
	}
}
