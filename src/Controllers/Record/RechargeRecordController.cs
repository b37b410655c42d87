using BraraVik;
using BraraVik.Web;
using WelveNix.DBModel;
using WelveNix.DBModel.Record;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
/// <summary>
///充值记录
/// </summary>
namespace WelveNix.WebAPI.Controllers.Record
{
    public class RechargeRecordController : BaseWebAPI<RechargeRecord, RechargeRecordSC, WelveNixDB>
    {
        /// <summary>
        ///get one
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override HandlerResult<RechargeRecord> Get(long id)
        {
            return base.Get(id);
        }

        /// <summary>
        ///search list
        /// </summary>
        /// <param name="sc"></param>
        /// <returns></returns>
        [Route("api/RechargeRecord/List")]
        public override HandlerResult<RechargeRecord> List(RechargeRecordSC sc)
        {
            return base.List(sc);
        }

        /// <summary>
        ///create 
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override HandlerResult<RechargeRecord> Post(RechargeRecord model)
        {
            return base.Post(model);
        }

        /// <summary>
        /// update
        /// </summary>
        /// <param name="id"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override HandlerResult<RechargeRecord> Put(long id, RechargeRecord model)
        {
            return base.Put(id, model);
        }

        /// <summary>
        /// delete
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override HandlerResult<RechargeRecord> Delete(long id)
        {
            return base.Delete(id);
        }
    }
}
