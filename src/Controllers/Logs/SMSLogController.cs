/*
 * Exposes create, read, update, delete and list endpoints for SMS log records. Each override
 * passes its arguments straight to the generic base controller typed on SMSLog, the SMSLogSC
 * criteria type and the WelveNixDB context.
 */
using BraraVik;
using WelveNix.DBModel;
using WelveNix.DBModel.Logs;
using System.Web.Http;

namespace WelveNix.WebAPI.Controllers.Logs
{
    public class SMSLogController
        : BaseWebAPI<SMSLog, SMSLogSC, WelveNixDB>
    {
        public override HandlerResult<SMSLog> Get(long id)
        {
            return base.Get(id);
        }

        /// <summary>
        /// The attribute route places List at api/SMSLog/List, apart from the id-based actions,
        /// with SMSLogSC carrying the list criteria.
        /// </summary>
        [Route("api/SMSLog/List")]
        public override HandlerResult<SMSLog> List(SMSLogSC sc)
        {
            return base.List(sc);
        }

        public override HandlerResult<SMSLog> Post(SMSLog model)
        {
            return base.Post(model);
        }

        public override HandlerResult<SMSLog> Put(long id, SMSLog model)
        {
            return base.Put(id, model);
        }

        public override HandlerResult<SMSLog> Delete(long id)
        {
            return base.Delete(id);
        }
    }
}
