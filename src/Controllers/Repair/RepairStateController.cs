/*
 * Serves RepairState records over Web API by inheriting BaseWebAPI with RepairStateSC and
 * WelveNixDB; every action forwards to its base counterpart, so this class only fixes the entity,
 * filter and context types.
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
    /// 报修报价
    /// </summary>
    public class RepairStateController : BaseWebAPI<RepairState, RepairStateSC, WelveNixDB>
    {
         /// <summary>
         /// Returns whatever base.Get yields for this id, with no extra filtering.
         /// </summary>
         public override HandlerResult<RepairState> Get(long id)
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
        [Route("api/RepairState/List")]
        public override HandlerResult<RepairState> List(RepairStateSC sc)
        {
            return base.List(sc);
        }

        public override HandlerResult<RepairState> Post(RepairState model)
        {
            return base.Post(model);
        }

        /// <summary>
        /// The id and model pass to base.Put exactly as received.
        /// </summary>
        public override HandlerResult<RepairState> Put(long id, RepairState model)
        {
            return base.Put(id, model);
        }

        /// <summary>
        /// Deletion is left wholly to base.Delete.
        /// </summary>
        public override HandlerResult<RepairState> Delete(long id)
        {
            return base.Delete(id);
        }
    }
}
