using BraraVik;
using BraraVik.Web;
using WelveNix.DBModel;
using WelveNix.DBModel.Record;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
/// <summary>
///机构积分汇率
/// </summary>
namespace WelveNix.WebAPI.Controllers.Record
{
    public class Rel_Org_PointController : BaseWebAPI<Rel_Org_Point, Rel_Org_PointSC, WelveNixDB>
    {
        /// <summary>
        ///get one
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override HandlerResult<Rel_Org_Point> Get(long id)
        {
            return base.Get(id);
        }

        /// <summary>
        ///search list
        /// </summary>
        /// <param name="sc"></param>
        /// <returns></returns>
        [Route("api/Rel_Org_Point/List")]
        public override HandlerResult<Rel_Org_Point> List(Rel_Org_PointSC sc)
        {
            return base.List(sc);
        }

        /// <summary>
        ///create 
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override HandlerResult<Rel_Org_Point> Post(Rel_Org_Point model)
        {
            return base.Post(model);
        }

        /// <summary>
        /// update
        /// </summary>
        /// <param name="id"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override HandlerResult<Rel_Org_Point> Put(long id, Rel_Org_Point model)
        {
            return base.Put(id, model);
        }

        /// <summary>
        /// delete
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override HandlerResult<Rel_Org_Point> Delete(long id)
        {
            return base.Delete(id);
        }
    }
}
