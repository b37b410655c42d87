/*
 * Serves RepairType records over Web API through BaseWebAPI, with RepairTypeSC as the list filter
 * and WelveNixDB as the context; each override calls the base method of the same name and returns
 * its HandlerResult unchanged.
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
    /// 维修类型
    /// </summary>
    public class RepairTypeController : BaseWebAPI<RepairType, RepairTypeSC, WelveNixDB>
    {
         public override HandlerResult<RepairType> Get(long id)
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
        [Route("api/RepairType/List")]
        public override HandlerResult<RepairType> List(RepairTypeSC sc)
        {
            // The sc filter is handed to base.List as is, so paging and ordering follow the base
            // class.
            return base.List(sc);
        }

        public override HandlerResult<RepairType> Post(RepairType model)
        {
            return base.Post(model);
        }

        public override HandlerResult<RepairType> Put(long id, RepairType model)
        {
            return base.Put(id, model);
        }

        /// <summary>
        /// Deletion by id is delegated whole to base.Delete.
        /// </summary>
        public override HandlerResult<RepairType> Delete(long id)
        {
            return base.Delete(id);
        }
    }
}
