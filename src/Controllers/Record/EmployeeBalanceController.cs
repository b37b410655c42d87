using BraraVik;
using BraraVik.Web;
using WelveNix.DBModel;
using WelveNix.DBModel.Record;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
/// <summary>
///员工余额
/// </summary>
namespace WelveNix.WebAPI.Controllers.Record
{
    public class EmployeeBalanceController : BaseWebAPI<EmployeeBalance, EmployeeBalanceSC, WelveNixDB>
    {
        /// <summary>
        ///get one
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override HandlerResult<EmployeeBalance> Get(long id)
        {
            return base.Get(id);
        }

        /// <summary>
        ///search list
        /// </summary>
        /// <param name="sc"></param>
        /// <returns></returns>
        [Route("api/EmployeeBalance/List")]
        public override HandlerResult<EmployeeBalance> List(EmployeeBalanceSC sc)
        {
            return base.List(sc);
        }

        /// <summary>
        ///create 
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override HandlerResult<EmployeeBalance> Post(EmployeeBalance model)
        {
            return base.Post(model);
        }

        /// <summary>
        /// update
        /// </summary>
        /// <param name="id"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override HandlerResult<EmployeeBalance> Put(long id, EmployeeBalance model)
        {
            return base.Put(id, model);
        }

        /// <summary>
        /// delete
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override HandlerResult<EmployeeBalance> Delete(long id)
        {
            return base.Delete(id);
        }
    }
}
