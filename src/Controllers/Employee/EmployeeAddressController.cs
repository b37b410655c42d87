/*
 * Exposes create, read, update, delete and list endpoints for EmployeeAddress records by
 * overriding each action of the generic BaseWebAPI and handing its arguments unchanged to the base
 * implementation, with EmployeeAddressSC as the search-criteria type and WelveNixDB as the
 * database context. No action here adds checks or alters data.
 */
using BraraVik;
using System.Collections.Generic;
using WelveNix.DBModel;
using System.Web.Http;
using WelveNix.DBModel.Employee;

namespace WelveNix.WebAPI.Controllers.Employee
{
    /// <summary>
    /// 地址
    /// </summary>
    public class EmployeeAddressController : BaseWebAPI<EmployeeAddress, EmployeeAddressSC, WelveNixDB>
    {
        //
        // GET: /EmployeeAddress/{id}

        public override HandlerResult<EmployeeAddress> Get(long id)
        {
            return base.Get(id);
        }

        /// <summary>
        /// The explicit route makes the list action reachable by name rather than by HTTP verb
        /// alone.
        /// </summary>
        [Route("api/EmployeeAddress/List")]
        public override HandlerResult<EmployeeAddress> List(EmployeeAddressSC sc)
        {
            return base.List(sc);
        }

        //
        // POST: /EmployeeAddress

        public override HandlerResult<EmployeeAddress> Post(EmployeeAddress model)
        {
            return base.Post(model);
        }

        //
        // PUT: /EmployeeAddress

        public override HandlerResult<EmployeeAddress> Put(long id, EmployeeAddress model)
        {
            return base.Put(id, model);
        }

        //
        // DELETE: /EmployeeAddress/{id}

        public override HandlerResult<EmployeeAddress> Delete(long id)
        {
            return base.Delete(id);
        }


    }
}
