/*
 * Serves RepairLog entries over Web API by inheriting BaseWebAPI with RepairLogSC as the filter
 * type and WelveNixDB as the context; the five overrides add no logic of their own and return the
 * base results unchanged.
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
    /// 维修日志
    /// </summary>
    public class RepairLogController : BaseWebAPI<RepairLog, RepairLogSC, WelveNixDB>
    {
         /// <summary>
         /// Returns base.Get's result unchanged, so a missing id is handled however the base
         /// handles it.
         /// </summary>
         public override HandlerResult<RepairLog> Get(long id)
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
        [Route("api/RepairLog/List")]
        public override HandlerResult<RepairLog> List(RepairLogSC sc)
        {
            return base.List(sc);
        }

        /// <summary>
        /// Saving a new log is done entirely by base.Post; the model is not altered here.
        /// </summary>
        public override HandlerResult<RepairLog> Post(RepairLog model)
        {
            return base.Post(model);
        }

        public override HandlerResult<RepairLog> Put(long id, RepairLog model)
        {
            return base.Put(id, model);
        }

        public override HandlerResult<RepairLog> Delete(long id)
        {
            return base.Delete(id);
        }
    }
}
