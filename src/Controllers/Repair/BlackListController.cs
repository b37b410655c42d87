/*
 * Serves BlackList records over Web API through the generic BaseWebAPI, with BlackListSC as the
 * list filter and WelveNixDB as the data context; every override passes its arguments straight to
 * the base, so all behavior lives in BaseWebAPI.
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
    /// 黑名单记录表（会员手机号是否在黑名单）
    /// </summary>
    public class BlackListController : BaseWebAPI<BlackList, BlackListSC, WelveNixDB>
    {
         public override HandlerResult<BlackList> Get(long id)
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
        [Route("api/BlackList/List")]
        public override HandlerResult<BlackList> List(BlackListSC sc)
        {
            // The route is a literal string, so renaming this class leaves the List URL unchanged.
            return base.List(sc);
        }

        public override HandlerResult<BlackList> Post(BlackList model)
        {
            return base.Post(model);
        }

        /// <summary>
        /// Forwards id and model untouched; whatever check ties the id to the model, if any, is
        /// made in base.Put.
        /// </summary>
        public override HandlerResult<BlackList> Put(long id, BlackList model)
        {
            return base.Put(id, model);
        }

        public override HandlerResult<BlackList> Delete(long id)
        {
            return base.Delete(id);
        }
    }
}
