/*
 * Exposes organization endpoints by passing every call straight to the generic base controller,
 * with List also reachable at the fixed route api/Organize/List.
 */
using BraraVik;
using WelveNix.DBModel;
using WelveNix.DBModel.Organize;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

namespace WelveNix.WebAPI.Controllers.Organize
{
    public class OrganizeInfoController : BaseWebAPI<OrganizeInfo, OrganizeInfoSC, WelveNixDB>
    {
        public override HandlerResult<OrganizeInfo> Get(long id)
        {
            return base.Get(id);
        }
        /// <summary>
        /// List applies no login or ownership filter, so the search criteria come solely from the
        /// caller.
        /// </summary>
        [Route("api/Organize/List")]
        public override HandlerResult<OrganizeInfo> List(OrganizeInfoSC sc)
        {
            return base.List(sc);
        }
        public override HandlerResult<OrganizeInfo> Post(OrganizeInfo model)
        {
            return base.Post(model);
        }
        public override HandlerResult<OrganizeInfo> Put(long id, OrganizeInfo model)
        {
            return base.Put(id, model);
        }
        public override HandlerResult<OrganizeInfo> Delete(long id)
        {
            return base.Delete(id);
        }
    }
}
