/*
 * Serves RepairReportPic records over Web API via BaseWebAPI, parameterized with RepairReportPicSC
 * for list queries and WelveNixDB as the context; the overrides are pure pass-throughs, so this
 * entity gets exactly the base class behavior.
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
    /// 移机照片/维修报价照片
    /// </summary>
    public class RepairReportPicController : BaseWebAPI<RepairReportPic, RepairReportPicSC, WelveNixDB>
    {
         public override HandlerResult<RepairReportPic> Get(long id)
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
        [Route("api/RepairReportPic/List")]
        public override HandlerResult<RepairReportPic> List(RepairReportPicSC sc)
        {
            // The path is a literal, so it stays api/RepairReportPic/List even if the class or
            // entity is renamed.
            return base.List(sc);
        }

        public override HandlerResult<RepairReportPic> Post(RepairReportPic model)
        {
            return base.Post(model);
        }

        /// <summary>
        /// Updates go through base.Put with the id and the model kept separate, exactly as
        /// received.
        /// </summary>
        public override HandlerResult<RepairReportPic> Put(long id, RepairReportPic model)
        {
            return base.Put(id, model);
        }

        public override HandlerResult<RepairReportPic> Delete(long id)
        {
            return base.Delete(id);
        }
    }
}
