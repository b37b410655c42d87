/*
 * Serves RepairLogPic records over Web API through BaseWebAPI, typed with RepairLogPicSC for list
 * filtering and WelveNixDB for storage; none of the overrides change arguments or results, so
 * changes to request handling belong in the base or must be added around these calls.
 */
using System.Collections.Generic;
using BraraVik;
using WelveNix.DBModel;
using WelveNix.DBModel.Repair;
using WelveNix.Common;
using System.Data.Entity;
using System.Web.Http;

namespace WelveNix.WebAPI.Controllers.Repair
{
    /// <summary>
    /// 维修日志图片
    /// </summary>
    public class RepairLogPicController : BaseWebAPI<RepairLogPic, RepairLogPicSC, WelveNixDB>
    {
         public override HandlerResult<RepairLogPic> Get(long id)
        {
            return base.Get(id);
        }

      
        /// <summary>
        /// query string paramters:
        /// IncludeDeleted
        /// Ids
        /// Ps
        /// Pn
        /// SkipCount
        /// OrderBy
        /// 按Seq
        /// </summary>
        /// <returns></returns>
        [Route("api/RepairLogPic/List")]
        public override HandlerResult<RepairLogPic> List(RepairLogPicSC sc)
        {
            // Only this action carries an explicit route; the others rely on whatever routing the
            // base or configuration supplies.
            return base.List(sc);
        }

        public override HandlerResult<RepairLogPic> Post(RepairLogPic model)
        {
            return base.Post(model);
        }

        public override HandlerResult<RepairLogPic> Put(long id, RepairLogPic model)
        {
            return base.Put(id, model);
        }

        public override HandlerResult<RepairLogPic> Delete(long id)
        {
            return base.Delete(id);
        }
    }
}
