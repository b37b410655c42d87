/*
 * Exposes create, read, update, delete and list endpoints for InspectionInterval records by
 * overriding each action of the generic BaseWebAPI and passing its arguments straight to the base
 * implementation, using InspectionIntervalSC for search criteria and WelveNixDB as the database
 * context. Any validation or persistence behavior comes from the base class.
 */
using BraraVik;
using System.Collections.Generic;
using WelveNix.DBModel;
using System.Web.Http;
using WelveNix.DBModel.Inspection;

namespace WelveNix.WebAPI.Controllers.Inspection
{
    /// <summary>
    /// 巡查间隔
    /// </summary>
    public class InspectionIntervalController : BaseWebAPI<InspectionInterval, InspectionIntervalSC, WelveNixDB>
    {
        //
        // GET: /InspectionInterval/{id}

        public override HandlerResult<InspectionInterval> Get(long id)
        {
            return base.Get(id);
        }

        /// <summary>
        /// The explicit route makes the list action reachable by name rather than by HTTP verb
        /// alone.
        /// </summary>
        [Route("api/InspectionInterval/List")]
        public override HandlerResult<InspectionInterval> List(InspectionIntervalSC sc)
        {
            return base.List(sc);
        }

        //
        // POST: /InspectionInterval

        public override HandlerResult<InspectionInterval> Post(InspectionInterval model)
        {
            return base.Post(model);
        }

        //
        // PUT: /InspectionInterval

        public override HandlerResult<InspectionInterval> Put(long id, InspectionInterval model)
        {
            return base.Put(id, model);
        }

        //
        // DELETE: /InspectionInterval/{id}

        public override HandlerResult<InspectionInterval> Delete(long id)
        {
            return base.Delete(id);
        }


    }
}
