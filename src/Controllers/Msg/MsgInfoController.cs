/*
 * Serves message records through BaseWebAPI's get, create, update and delete actions, which pass
 * their arguments unchanged to the base class. This controller has no list override. It also adds
 * a Home summary for the signed-in employee, which resolves the caller through GetAuth and reads
 * from a fresh WelveNixDB context.
 */
using BraraVik;
using System;
using System.Linq;
using WelveNix.DBModel;
using System.Web.Http;
using WelveNix.DBModel.Msg;

namespace WelveNix.WebAPI.Controllers.Msg
{
    /// <summary>
    /// 消息
    /// </summary>
    public class MsgInfoController : BaseWebAPI<MsgInfo, MsgInfoSC, WelveNixDB>
    {
        //
        // GET: /MsgInfo/{id}

        public override HandlerResult<MsgInfo> Get(long id)
        {
            return base.Get(id);
        }

        //
        // POST: /MsgInfo

        public override HandlerResult<MsgInfo> Post(MsgInfo model)
        {
            return base.Post(model);
        }

        //
        // PUT: /MsgInfo

        public override HandlerResult<MsgInfo> Put(long id, MsgInfo model)
        {
            return base.Put(id, model);
        }

        //
        // DELETE: /MsgInfo/{id}

        public override HandlerResult<MsgInfo> Delete(long id)
        {
            return base.Delete(id);
        }

        public HandlerResult<MsgInfo> Home()
        {
            // A null id from GetAuth means the caller is not signed in, so Home returns state -1
            // before touching the database.
            var EmployeeInfoId = GetAuth();
            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }
            try
            {
                using (var db = new WelveNixDB())
                {
                    hr.state = 1;
                    // f1 holds the AddTime and MsgContent of the caller's message with the highest
                    // MsgInfoId, or null if they have none. f2 counts the caller's messages whose
                    // IsRead is false, which is zero when nothing is unread.
                    hr.data = new
                    {
                        f1 = db.MsgInfo.OrderByDescending(s => s.MsgInfoId).Where(s => s.ToId == EmployeeInfoId).Select(s => new { s.AddTime, s.MsgContent }).FirstOrDefault(),
                        f2 = db.MsgInfo.Count(s => s.ToId == EmployeeInfoId && s.IsRead == false)
                    };
                }
            }
            catch (Exception ex)
            {
                // Query errors come back as the exception message with state -1 and are also
                // written to the error log.
                hr.state = -1;
                hr.msg = ex.Message;
                Log4Helper.Error(ex + "");
            }
            return hr;
        }
    }
}
