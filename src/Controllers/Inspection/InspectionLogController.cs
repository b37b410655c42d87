/*
 * Exposes inspection log records over Web API: get, post, put and delete pass straight to the base
 * controller, while List and Log first require a non-null result from GetAuth. Log records one
 * scan of an inspection point's QR code for the signed-in employee and marks whether it counts as
 * a valid scan. Both methods report through the shared hr object.
 */
using BraraVik;
using System;
using System.Collections.Generic;
using System.Linq;
using WelveNix.DBModel;
using System.Web.Http;
using WelveNix.DBModel.Inspection;

namespace WelveNix.WebAPI.Controllers.Inspection
{
    /// <summary>
    /// 巡查记录
    /// </summary>
    public class InspectionLogController : BaseWebAPI<InspectionLog, InspectionLogSC, WelveNixDB>
    {
        //
        // GET: /InspectionLog/{id}

        public override HandlerResult<InspectionLog> Get(long id)
        {
            return base.Get(id);
        }

        [Route("api/InspectionLog/List")]
        public override HandlerResult<InspectionLog> List(InspectionLogSC sc)
        {
            var EmployeeInfoId = GetAuth();
            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }
            // Replaces any employee filter in the request with just the signed-in employee's id.
            sc.EmployeeInfoIdArr = new long?[] { EmployeeInfoId };
            return base.List(sc);
        }

        //
        // POST: /InspectionLog

        public override HandlerResult<InspectionLog> Post(InspectionLog model)
        {
            return base.Post(model);
        }

        //
        // PUT: /InspectionLog

        public override HandlerResult<InspectionLog> Put(long id, InspectionLog model)
        {
            return base.Put(id, model);
        }

        //
        // DELETE: /InspectionLog/{id}

        public override HandlerResult<InspectionLog> Delete(long id)
        {
            return base.Delete(id);
        }

        public HandlerResult<InspectionLog> Log(long InspectionInfoId, long QRVersion)
        {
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
                    var QRInfo = db.InspectionInfo.Where(s => s.InspectionInfoId == InspectionInfoId).FirstOrDefault();
                    // An unknown id returns state -1 and writes no log row.
                    if (QRInfo == null)
                    {
                        hr.state = -1;
                        hr.msg = "设备不存在";
                        return hr;
                    }
                    // The validity window below is checked against this one captured time.
                    var time = DateTime.Now;
                    var model = new InspectionLog();
                    model.AddTime = DateTime.Now;
                    model.EmployeeInfoId = EmployeeInfoId;
                    model.InspectionInfoId = InspectionInfoId;
                    model.QRVersion = QRVersion;
                    // By default a scan succeeds only when the scanned QRVersion equals the
                    // current one.
                    model.IsSuccess = QRInfo.QRVersion == QRVersion;
                    model.IP = IP.GetClientIP();
                    // With both dates set, the scan must also fall strictly inside the window. For
                    // example, with a window of 09:00–17:00, a matching scan at exactly 17:00
                    // fails. If either date is null, only the version check applies.
                    if (QRInfo.BeginDate != null && QRInfo.EndDate != null)
                    {
                        if (QRInfo.QRVersion == QRVersion && QRInfo.BeginDate < time && time < QRInfo.EndDate)
                        {
                            model.IsSuccess = true;
                        }
                        else
                        {
                            model.IsSuccess = false;
                        }
                    }
                    // The row is saved before state becomes 1, so a save error reaches the catch
                    // with state -1.
                    model.CreateAndFlush(db);
                    hr.state = 1;
                    hr.msg = "操作成功";

                }
            }
            catch (Exception ex)
            {
                // The exception text goes back to the caller and is also logged.
                hr.state = -1;
                hr.msg = ex.Message;
                Log4Helper.Error(ex + "");
            }
            return hr;
        }

    }
}
