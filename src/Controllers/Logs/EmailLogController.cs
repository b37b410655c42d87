/*
 * Exposes create, read, update, delete and list endpoints for email log records. Each override
 * passes its arguments straight to the generic base controller typed on EmailLog, the EmailLogSC
 * criteria type and the WelveNixDB context.
 */
using BraraVik;
using WelveNix.DBModel;
using WelveNix.DBModel.Logs;
using System.Web.Http;

namespace WelveNix.WebAPI.Controllers.Logs
{
    public class EmailLogController
        : BaseWebAPI<EmailLog, EmailLogSC, WelveNixDB>
    {
        public override HandlerResult<EmailLog> Get(long id)
        {
            return base.Get(id);
        }

        /// <summary>
        /// The attribute route places List at api/EmailLog/List, apart from the id-based actions,
        /// and its EmailLogSC argument carries the list criteria.
        /// </summary>
        [Route("api/EmailLog/List")]
        public override HandlerResult<EmailLog> List(EmailLogSC sc)
        {
            return base.List(sc);
        }

        public override HandlerResult<EmailLog> Post(EmailLog model)
        {
            return base.Post(model);
        }

        public override HandlerResult<EmailLog> Put(long id, EmailLog model)
        {
            return base.Put(id, model);
        }

        public override HandlerResult<EmailLog> Delete(long id)
        {
            return base.Delete(id);
        }
    }
}
