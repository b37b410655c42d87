/*
 * Exposes create, read, update, delete and list endpoints for InspectionType records. Each action
 * overrides the generic BaseWebAPI and forwards its arguments unchanged to the base
 * implementation, with InspectionTypeSC for search criteria and WelveNixDB as the database
 * context. No extra checks are added here.
 */
using BraraVik;
using System.Collections.Generic;
using WelveNix.DBModel;
using System.Web.Http;
using WelveNix.DBModel.Inspection;

namespace WelveNix.WebAPI.Controllers.Inspection
{
    /// <summary>
    /// 巡查设备类型
    /// </summary>
    public class InspectionTypeController : BaseWebAPI<InspectionType, InspectionTypeSC, WelveNixDB>
    {
        //
        // GET: /InspectionType/{id}

        public override HandlerResult<InspectionType> Get(long id)
        {
            return base.Get(id);
        }

        /// <summary>
        /// The explicit route makes the list action reachable by name rather than by HTTP verb
        /// alone.
        /// </summary>
        [Route("api/InspectionType/List")]
        public override HandlerResult<InspectionType> List(InspectionTypeSC sc)
        {
            return base.List(sc);
        }

        //
        // POST: /InspectionType

        public override HandlerResult<InspectionType> Post(InspectionType model)
        {
            return base.Post(model);
        }

        //
        // PUT: /InspectionType

        public override HandlerResult<InspectionType> Put(long id, InspectionType model)
        {
            return base.Put(id, model);
        }

        //
        // DELETE: /InspectionType/{id}

        public override HandlerResult<InspectionType> Delete(long id)
        {
            return base.Delete(id);
        }


    }
}
