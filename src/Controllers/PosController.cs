/*
 * Serves a point-of-sale flow over HTTP. A terminal operator logs in with a time-stamped SHA-1
 * password and a device bound to the operator's organization. A customer's code (user id plus sign
 * time) is paid by draining points from the user's older recharge records, converted to money at a
 * per-month rate from CommonSettings. The terminal can then list its recent receipts, and the
 * customer side can poll for the payment. CostRecord.SignTime links PayPos, its replay check and
 * PosPayState. playAudio sends '$'-framed JSON over TCP to a configured host, and testAudio runs a
 * batch of announcements through it.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using WelveNix.DBModel;
using System.Data.Entity;
using WelveNix.DBModel.Settings;
using WelveNix.DBModel.Employee;
using BraraVik;
using WelveNix.DBModel.Record;
using WelveNix.DBModel.Msg;
using System.Net.Sockets;
using Newtonsoft.Json;
using System.Threading;
using System.Media;
using WelveNix.DBModel.Organize;

namespace WelveNix.WebAPI.Controllers
{
    public class PosController : ApiController
    {
        [HttpPost]
        /// <summary>
        /// 验证登录
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public JsonResult LogInPos([FromBody]JObject args)
        {
            // Fields are read through dynamic access, so a property missing from the body comes
            // back as null and is caught by the empty checks below.
            dynamic json = args;
            string mobile = (string)json.mobile;//手机号
            string pwd = (string)json.pwd;//密码
            string time = (string)json.time;//时间戳
            // The device code is lowercased here and the stored code is lowercased in the query,
            // so the binding match ignores case.
            string device = ((string)json.device)?.ToLower();//设备编码
            JsonResult result = new JsonResult();
            if (mobile == null || mobile == "")
            {
                result.State = -1;
                result.Msg = "请输入手机号！";
                return result;
            }
            if (pwd == null || pwd == "")
            {
                result.State = -1;
                result.Msg = "请输入密码！";
                return result;
            }
            if (time == null || time == "")
            {
                result.State = -1;
                result.Msg = "登录超时，请重新登录！";
                return result;
            }
            if (device == null || device == "")
            {
                result.State = -1;
                result.Msg = "未获取到设备信息！";
                return result;
            }
            if (!Common.IsMobilePhone(mobile))
            {
                result.State = -1;
                result.Msg = "请输入正确的手机号！";
                return result;
            }
            // Only age is limited: a stamp 11 minutes old gives a value of 11, which is over 10
            // and is rejected.
            TimeSpan ts = DateTime.Now - Common.ConvertStringToDateTime(time);
            double value = ts.TotalMinutes;
            if (value > 10)
            {//10分钟内 
                result.State = -1;
                result.Msg = "登录超时，请重新登录！";
                return result;
            }
            using (WelveNixDB db = new WelveNixDB())
            {
                EmployeeInfoSC employeeInfoSC = new EmployeeInfoSC();
                employeeInfoSC.LoginName = mobile;
                EmployeeInfo userInfo = EmployeeInfo.SearchOne(employeeInfoSC, db);
                if (userInfo == null)
                {
                    result.State = -1;
                    result.Msg = "未找到用户信息！";
                    return result;
                }
                // The client must send the lowercase SHA-1 hex of lowercase(LoginName + stored
                // LoginPassword + time). Because time is part of the hash, a given pwd matches
                // only together with its own time, and the 10-minute check bounds how long that
                // pair is accepted.
                string temp = Security.Cryptography.GetSHA1String((userInfo.LoginName + userInfo.LoginPassword + time).ToLower()).ToLower();
                if (pwd != temp)
                {
                    result.State = -1;
                    result.Msg = "账户或者密码错误，请重新输入";
                    return result;
                }
                // Login requires both OrganizeTypeId 2 on the employee's organization and
                // EmployeeStateId 1; failing either gives the same permission message.
                if (userInfo.MPOrganizeId.OrganizeTypeId != 2 || userInfo.EmployeeStateId != 1)
                {
                    result.State = -1;
                    result.Msg = "您没有权限，请联系管理员";
                    return result;
                }
                // The device must be registered under the same OrganizeId as the employee. The
                // separate State -2 and the echoed code let the terminal show what to bind.
                var device1 = db.DeviceInfo.Where(w => w.OrganizeId == userInfo.OrganizeId && w.DevinceUNID.ToLower() == device).FirstOrDefault();
                if (device1 == null)
                {
                    result.State = -2;
                    result.Msg = "该设备未绑定，请联系管理员，该手机设备码为  " + device;
                    return result;
                }
                result.State = 0;
                result.Msg = "登录成功";
                // Data carries the operator's EmployeeInfoId. PayPos later looks up its posId
                // among EmployeeInfo ids.
                result.Data = userInfo.EmployeeInfoId.ToString();
            }
            return result;
        }



        [HttpPost]
        /// <summary>
        /// 付款接口
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public JsonResult PayPos([FromBody]JObject args)
        {
            JsonResult result = new JsonResult();
            try
            {
                dynamic json = args;
                string money = (string)json.money;
                int posId = 0;
                string posIdS = (string)json.posId;
                string userIdS = (string)json.userid;
                string time = (string)json.time;
                // The same age check as login, with a 5-minute window. The time is the code's sign
                // time and is stored later as SignTime.
                TimeSpan ts = DateTime.Now - Common.ConvertStringToDateTime(time);
                double value = ts.TotalMinutes;
                if (value > 5 || userIdS == null || userIdS == "")
                {//5分钟内;且存在  
                    result.State = -1;
                    result.Msg = "二维码已过期，请重新尝试！";
                    return result;
                }
                if (posIdS == null || posIdS == "" || money == null || money == "")
                {
                    result.State = -1;
                    result.Msg = "参数错误！";
                    return result;
                }
                // Non-numeric money or posId makes these conversions throw, which lands in the
                // catch at the end with State -1.
                decimal paymoney = Convert.ToDecimal(money);
                posId = Convert.ToInt32(posIdS);
                if (paymoney <= 0 || posId <= 0)
                {
                    result.State = -1;
                    result.Msg = "参数错误！";
                    return result;
                }
                string orgN = "";
                long userId = long.Parse(userIdS);
                using (WelveNixDB db = new WelveNixDB())
                using (var transaction = db.Database.BeginTransaction())
                {
                    //锁定该用户的余额行，同一用户的付款依次处理
                    db.Database.ExecuteSqlCommand("SELECT 1 FROM \"EmployeeBalance\" WHERE \"EmployeeInfoId\" = @p0 FOR UPDATE", userId);
                    #region 判断码是否存在
                    // This check runs after the balance-row lock above. A concurrent payment for
                    // the same user that holds a balance row waits there until this transaction
                    // ends, and then finds the committed CostRecord with the same user and
                    // SignTime.
                    var record = db.CostRecord.Where(w => w.EmployeeInfoId.ToString() == userIdS && w.SignTime.ToString() == time).FirstOrDefault();
                    if (record != null)
                    {
                        result.State = -1;
                        result.Msg = "二维码已使用，请刷新";
                        return result;
                    }
                    #endregion
                    #region 用户判断
                    // The query runs in two stages. The database returns the user and any rows
                    // parented to it, and the in-memory filter then keeps only a top-level row
                    // (ParentId null) with ConsumerRoleId 1 or 2. A row with ParentId null can
                    // only match through its own id, so the payer is userId itself.
                    var userInfo = db.EmployeeInfo.Where(w => (w.ParentId == userId || w.EmployeeInfoId == userId) && w.DeleteTime == null).ToArray().Where(w => w.ParentId == null && (w.ConsumerRoleId == 1 || w.ConsumerRoleId == 2)).FirstOrDefault();
                    if (userInfo == null)
                    {
                        result.State = -1;
                        result.Msg = "用户无权限！";
                        return result;
                    }
                    // EmployeeStateId 2 blocks payment even when the role checks pass.
                    if (userInfo.EmployeeStateId == 2)
                    {
                        result.State = -1;
                        result.Msg = "员工已离职，无法消费！";
                        return result;
                    }
                    if (userInfo == null)
                    {
                        result.State = -1;
                        result.Msg = "该用户点数不可用！";
                        return result;
                    }
                    // The newest EmployeeBalance row by RelId is the aggregate that gets debited.
                    var balance = db.EmployeeBalance.Where(w => w.EmployeeInfoId == userInfo.EmployeeInfoId).OrderByDescending(w => w.RelId).FirstOrDefault();
                    if (balance == null)
                    {
                        result.State = -1;
                        result.Msg = "该用户点数不可用！";
                        return result;
                    }
                    DateTime timeObj = DateTime.Now;
                    decimal payCount = 0;
                    //本月开始时间
                    DateTime lastMonth = Convert.ToDateTime(timeObj.ToString("yyyy-MM-01 00:00:00"));
                    // Ascending RelId order means the oldest recharges are drained first, and both
                    // loops below rely on this same order.
                    var recharges = db.RechargeRecord.Where(s => s.EmployeeInfoId == userInfo.EmployeeInfoId && s.PointBalance > 0 && s.AddTime < lastMonth).OrderBy(s => s.RelId).ToArray();
                    foreach (var item in recharges)
                    {
                        string tempDate = item.AddTime.Value.ToString("yyyy-MM-01");
                        // The rate is keyed by the recharge's month as "yyyy-MM-01" under settings
                        // type 1. A single missing rate aborts the whole payment before anything
                        // is written.
                        string BelowExpense = db.CommonSettings.Where(s => s.CommonSettingsTypeId == 1 && s.CommonKey == tempDate).Select(s => s.CommonValue).FirstOrDefault();
                        if (string.IsNullOrEmpty(BelowExpense))
                        {
                            result.State = -1;
                            result.Msg = "系统故障，请联系管理员！";
                            return result;
                        }
                        // For example, 100 points at rate 0.5 plus 40 points at rate 1 give a
                        // spendable total of 50 + 40 = 90.
                        payCount += item.PointBalance.Value * Convert.ToDecimal(BelowExpense);
                    }
                    if (payCount < paymoney)
                    {
                        result.State = -1;
                        result.Msg = "扣款失败，余额不足！";
                        return result;
                    }
                    //有效消费
                    decimal payMoney = paymoney;
                    //本次一共消费掉多少点
                    decimal payPoint = 0;
                    foreach (var item in recharges)
                    {
                        string tempDate = item.AddTime.Value.ToString("yyyy-MM-01");
                        // The rates are re-read here. The first pass already proved that each one
                        // exists for this same set of records.
                        string BelowExpense = db.CommonSettings.Where(s => s.CommonSettingsTypeId == 1 && s.CommonKey == tempDate).Select(s => s.CommonValue).FirstOrDefault();
                        //记录的余额
                        payCount = item.PointBalance.Value * Convert.ToDecimal(BelowExpense);
                        // The record covers the remainder, so only part of it is taken and the
                        // loop stops. Continuing the example with a payment of 70: the first
                        // record's 50 is less than 70, so it is emptied, leaving 20 to pay with
                        // 100 points used. The second record's 40 exceeds 20, so the loop takes 20
                        // points and ends with 120 points used.
                        if (payCount > payMoney)
                        {//当数据库余额大于本次余额
                            // Ceiling rounds points up. Paying 3 at a rate of 2 gives 1.5, which
                            // becomes 2 points.
                            decimal point = Math.Ceiling(payMoney / Convert.ToDecimal(BelowExpense));
                            item.PointBalance = item.PointBalance - point;
                            item.UpdateAndFlush(db);
                            payPoint += point;
                            break;
                        }
                        else if (payCount == payMoney)
                        {//当数据库余额等于本次余额
                            // An exact match empties the record and ends the loop.
                            payPoint += item.PointBalance.Value;
                            item.PointBalance = 0;
                            item.UpdateAndFlush(db);
                            break;
                        }
                        else
                        {//当数据库余额小于本次余额
                            // The record is emptied and the shortfall carries to the next one.
                            // Since the first pass guaranteed enough funds, one of the break
                            // branches is reached.
                            payMoney -= payCount;
                            payPoint += item.PointBalance.Value;
                            item.PointBalance = 0;
                            item.UpdateAndFlush(db);
                        }
                    }

                    // The aggregate balance drops by the same total points taken from the recharge
                    // records, which keeps the two in step.
                    balance.Point = balance.Point - payPoint;
                    balance.UpdateTime = DateTime.Now;
                    balance.UpdateAndFlush(db);
                    #region 记录
                    CostRecord costRecord = new CostRecord();
                    costRecord.EmployeeInfoId = userId;
                    costRecord.PosId = posId;
                    // posId is resolved as an EmployeeInfo id. If none is found, the record keeps
                    // its default OrganizeId and the response's OrgName stays empty.
                    var posInfo = db.EmployeeInfo.Where(w => w.EmployeeInfoId == posId && w.DeleteTime == null).FirstOrDefault();
                    if (posInfo != null)
                    {
                        costRecord.OrganizeId = posInfo.OrganizeId;
                        var OrgItem = db.OrganizeInfo.Where(w => w.OrganizeId == posInfo.OrganizeId).FirstOrDefault();
                        if (OrgItem != null)
                        {
                            orgN = OrgItem.OrganizeName;
                        }
                    }

                    // CostTypeId 2 marks terminal payments and is the filter PosLog uses.
                    costRecord.CostTypeId = 2;
                    costRecord.AddTime = DateTime.Now;
                    costRecord.Point = payPoint;
                    costRecord.Amount = paymoney;
                    // SignTime stores the code's time as a long. The replay check above and
                    // PosPayState both match on it.
                    costRecord.SignTime = long.Parse(time);

                    costRecord.PointBalance = balance.Point;
                    costRecord.CreateAndFlush(db);
                    MsgInfo msg = new MsgInfo();
                    msg.AddTime = DateTime.Now;
                    msg.IsRead = false;
                    // Points and the remaining balance are formatted with two decimals, for
                    // example 120 points prints as 120.00.
                    msg.MsgContent = "你于" + db.OrganizeInfo.Where(s => s.OrganizeId == costRecord.OrganizeId).Select(s => s.OrganizeName).FirstOrDefault() + "消费" + Convert.ToDouble(payPoint).ToString("f2") + "点，账户剩余" + Convert.ToDouble(balance.Point).ToString("f2") + "点。";
                    msg.MsgTypeId = 4;
                    msg.ToId = userId;
                    msg.CreateAndFlush(db);
                    // The commit comes only after every write. An exception before this point
                    // leaves the transaction uncommitted, and disposing it rolls the writes back.
                    transaction.Commit();
                    #endregion
                    #endregion
                }
                result.State = 0;
                result.Msg = "收款成功";
                // SignTime in the response is the server's current time, not the code's sign time.
                result.Data = new { OrgName = orgN, SignTime = DateTime.Now, Money = paymoney };
                return result;
            }
            catch (Exception e)
            {
                result.State = -1;
                // Any failure is reported as State -1 with the full exception text and is also
                // logged.
                result.Msg = e.ToString();
                Log4Helper.Error(e + "");
                return result;
            }
        }
        [HttpPost]
        /// <summary>
        /// 收款情况
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public JsonResult PosLog([FromBody]JObject args)
        {
            JsonResult result = new JsonResult();
            try
            {
                dynamic json = args;
                string posIdS = (string)json.posId;
                if (posIdS == null || posIdS == "")
                {
                    result.State = -1;
                    result.Msg = "参数错误！";
                    return result;
                }
                int posId = Convert.ToInt32(posIdS);
                using (WelveNixDB db = new WelveNixDB())
                {
                    // The inner join drops cost records whose OrganizeId has no OrganizeInfo row.
                    // The newest 15 are taken, and ToArray runs before the final Select so the
                    // "f2" formatting happens in memory.
                    var data = db.CostRecord.Where(w => w.PosId == posId && w.CostTypeId == 2)
                                .Join(db.OrganizeInfo, cost => cost.OrganizeId, organ => organ.OrganizeId, (cost, orga) =>
                                new
                                {
                                    cost.Amount,
                                    cost.AddTime,
                                    orga.OrganizeName
                                })
                                .OrderByDescending(o => o.AddTime)
                                .Take(15)
                                .ToArray()
                                .Select(s => new { dt = s.AddTime, org = s.OrganizeName, money = s.Amount.Value.ToString("f2") });
                    result.State = 0;
                    result.Data = data;
                }

            }
            catch (Exception e)
            {
                // On failure the exception message goes into Data, not Msg, unlike the other
                // actions.
                result.Data = e.Message;
                result.State = -1;
                Log4Helper.Error(e + "");
            }
            return result;
        }
        [HttpGet]
        /// <summary>
        /// 是否收款成功
        /// </summary>
        /// <param name="orderSign"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public JsonResult PosPayState(string orderSign, string userId)
        {
            JsonResult result = new JsonResult();
            if (orderSign == null || orderSign == "" || userId == null || userId == "")
            {
                result.State = -1;
                result.Msg = "参数错误";
                return result;
            }
            using (WelveNixDB db = new WelveNixDB())
            {
                // orderSign is the sign time that PayPos stored in SignTime, so a match means that
                // code was paid.
                long signDate = long.Parse(orderSign);
                var record = db.CostRecord.Where(w => w.EmployeeInfoId.ToString() == userId && w.SignTime == signDate).FirstOrDefault();
                // State is 0 whether or not the payment exists. Msg tells the two cases apart, and
                // Data holds the points charged only when a record is found.
                result.State = 0;
                if (record != null)
                {
                    result.Msg = "付款成功";
                    result.Data = record.Point;
                }
                else
                {
                    result.Msg = "订单未完成";
                }
            }
            return result;
        }

        [HttpGet]
        public string playAudio(string id, string msg)
        {
            string back = "成功";
            try
            {
                // Each call opens its own connection to the AudioHost setting on port 8111 and
                // closes it after a single write.
                using (var socket = new TcpClient(System.Configuration.ConfigurationManager.AppSettings["AudioHost"], 8111))
                using (var stream = socket.GetStream())
                {
                    Msg m = new Msg();
                    m.id = id;
                    m.msg = msg;
                    string text = JsonConvert.SerializeObject(m);
                    // The JSON is framed by '$' on both sides, for example $ then
                    // {"id":"100","msg":"..."} then $, encoded as UTF-8.
                    var writebuffer = Encoding.UTF8.GetBytes("$" + text + "$");
                    stream.Write(writebuffer, 0, writebuffer.Length);
                }
            }
            catch (Exception e)
            {
                Log4Helper.Error(e.ToString());
                // The caller gets "成功" on success or the exception message on failure.
                back = e.Message;
            }
            return back;
        }


        [HttpGet]
        public void testAudio()
        {
            using (WelveNixDB db = new WelveNixDB())
            {
                // Every non-deleted employee gets seven announcements, each followed by a 3-second
                // pause, so about 21 seconds per employee. With 10 employees that is about 210
                // seconds in one request.
                var emps = db.EmployeeInfo.Where(w => w.DeleteTime == null).ToArray();
                foreach (var emp in emps)
                {
                    // The text carries pinyin with tone numbers for the greeting, and the
                    // employee's PYName is appended as stored.
                    string pl = "欢(huan1)迎(ying2)" + emp.PYName;
                    // playAudio's result string is ignored, so a failed send does not stop the
                    // loop.
                    playAudio("100", pl);
                    System.Threading.Thread.Sleep(3000);

                    pl = "欢(huan1)迎(ying2)" + emp.PYName + "的亲友";
                    playAudio("100", pl);
                    System.Threading.Thread.Sleep(3000);
                    // These five calls announce the employee with one to five guests.
                    for (int i = 1; i <= 5; i++)
                    {
                        pl = "欢(huan1)迎(ying2)" + emp.PYName + "带" + i + "位客人";
                        playAudio("100", pl);
                        System.Threading.Thread.Sleep(3000);
                    }
                }
            }
        }
        /// <summary>
        /// Serialized by JsonConvert with property names id and msg exactly as declared, forming
        /// the body that playAudio frames.
        /// </summary>
        public class Msg
        {
            public string id
            {
                get; set;
            }
            public string msg
            {
                get; set;
            }

        }
    }
}
