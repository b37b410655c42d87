/*
 * Serves RepairPic records over Web API by deriving from BaseWebAPI with RepairPicSC and
 * WelveNixDB as type arguments; each action simply returns what the matching base method returns.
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
    /// 维修前照片
    /// </summary>
    public class RepairPicController : BaseWebAPI<RepairPic, RepairPicSC, WelveNixDB>
    {
         public override HandlerResult<RepairPic> Get(long id)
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
        [Route("api/RepairPic/List")]
        public override HandlerResult<RepairPic> List(RepairPicSC sc)
        {
            return base.List(sc);
        }

        /// <summary>
        /// Creation is delegated whole to base.Post, which receives the model exactly as bound.
        /// </summary>
        public override HandlerResult<RepairPic> Post(RepairPic model)
        {
            return base.Post(model);
        }

        public override HandlerResult<RepairPic> Put(long id, RepairPic model)
        {
            return base.Put(id, model);
        }

        /// <summary>
        /// Deletion by id is left entirely to base.Delete, including what happens when no record
        /// has that id.
        /// </summary>
        public override HandlerResult<RepairPic> Delete(long id)
        {
            return base.Delete(id);
        }
    }
}
