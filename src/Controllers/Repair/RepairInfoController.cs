/*
 * Exposes repair requests over Web API. Employees submit a request and attach photos, the request
 * moves through numbered states, and the assigned repairer files a report that sends a message
 * back to the submitter. Each action first calls GetAuth; when that yields null, it returns the
 * inherited hr object with state -1 and a login prompt, and success sets state 1. Reads and state
 * changes match only rows where the caller is the submitter or the repairer, while the report step
 * matches only the repairer. Post returns the new request and log ids, which the client then
 * passes to AddPic so each photo is stored against both.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using BraraVik;
using WelveNix.BLL;
using WelveNix.DBModel;
using WelveNix.DBModel.Repair;
using System.IO;
using System.Configuration;

namespace WelveNix.WebAPI.Controllers.Repair
{
    public class RepairInfoController : BaseWebAPI<RepairInfo, RepairInfoSC, WelveNixDB>
    {
        public override HandlerResult<RepairInfo> Get(long id)
        {
            long? EmployeeInfoId = GetAuth();
            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }
            using (var db = new WelveNixDB())
            {

                hr.state = 1;
                // The filter combines the id with ownership, so someone else's request yields null
                // data while state is still 1. The projection also carries the request's pictures
                // and every city whose DeleteTime is null, so the client gets the city choices in
                // the same call.
                hr.data = db.RepairInfo.Where(s=>s.RepairInfoId==id && (s.EmployeeInfoId == EmployeeInfoId || s.RepairerId == EmployeeInfoId)).Select(s => new
                {
                    s.AddTime,
                    s.DefectPosition,
                    s.EmployeeInfoId,
                    s.RepairDetail,
                    s.RepairerId,
                    s.RepairInfoId,
                    s.RepairReport,
                    s.RepairStateId,
                    s.RepairTitle,
                    s.RepairTypeId,
                    s.CityId,
                    s.SubmitPosition,
                    s.RepairCost,
                    ImgList=db.RepairPic.Where(t=>t.RepairInfoId==s.RepairInfoId),
                    CityList= db.CityInfo.Where(t=>t.DeleteTime==null)
                }).FirstOrDefault();
            }
            return hr;
        }

        public HandlerResult<RepairInfo> GetReport(long id)
        {
            long? EmployeeInfoId = GetAuth();
            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }
            using (var db = new WelveNixDB())
            {

                hr.state = 1;
                // Uses the same ownership filter as Get but projects only the report fields, with
                // pictures taken from RepairReportPic, the table AddReportPic writes to.
                hr.data = db.RepairInfo.Where(s => s.RepairInfoId == id && (s.EmployeeInfoId == EmployeeInfoId || s.RepairerId == EmployeeInfoId)).Select(s => new
                {
                    s.RepairInfoId,
                    s.RepairReport,
                    s.RepairStateId,
                    ImgList = db.RepairReportPic.Where(t => t.RepairInfoId == s.RepairInfoId)
                }).FirstOrDefault();
            }
            return hr;
        }

        [Route("api/Repair/List")]
        public override HandlerResult<RepairInfo> List(RepairInfoSC sc)
        {
            long? EmployeeInfoId = GetAuth();
            if (EmployeeInfoId==null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }

            // Overwrites whatever EmployeeInfoId the client sent, so the criteria handed to
            // base.List carry the logged-in caller's id.
            sc.EmployeeInfoId = EmployeeInfoId;
            return base.List(sc);
        }

        public override HandlerResult<RepairInfo> Post(RepairInfo model)
        {
            long? EmployeeInfoId = GetAuth();
            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }

            // Checks run in the order defect position, detail, then type, and the first missing
            // one returns its own message; RepairTitle and SubmitPosition are not required.
            if (string.IsNullOrEmpty(model.DefectPosition))
            {
                hr.msg = "请填写缺陷位置!";
                hr.state = -1;
                return hr;
            }

            if (string.IsNullOrEmpty(model.RepairDetail))
            {
                hr.msg = "请填写缺陷详情!";
                hr.state = -1;
                return hr;
            }

            if (model.RepairTypeId == null)
            {
                hr.msg = "请选择缺陷类型!";
                hr.state = -1;
                return hr;
            }

            using (var db = new WelveNixDB())
            {
                // Any BlackList row for the caller blocks the submission before anything is
                // written.
                if (db.BlackList.Count(s => s.EmployeeInfoId == EmployeeInfoId) > 0)
                {
                    hr.msg = "无法报修，请联系管理员!";
                    hr.state = -1;
                    return hr;
                }

                // Server-side values replace client ones: the submitter is the caller and each new
                // request starts in state 1.
                model.EmployeeInfoId = EmployeeInfoId;
                model.AddTime = DateTime.Now;
                model.RepairStateId = 1;
                model.CreateAndFlush(db);
                
                RepairLog log = new RepairLog();
                log.AddTime = model.AddTime;
                log.RepairDetail = model.RepairDetail;
                // RepairInfoId is read only after the request's CreateAndFlush, so the log row
                // refers to the newly saved request; the log copies the submitted field values
                // rather than pointing at them.
                log.RepairInfoId = model.RepairInfoId;
                log.RepairTitle = model.RepairTitle;
                log.RepairTypeId = model.RepairTypeId;
                log.SubmitPosition = model.SubmitPosition;
                log.CreateAndFlush(db);

                hr.state = 1;

                hr.msg = "提交成功";
                // Both ids go back to the client, which needs them as the Id and LogId arguments
                // of AddPic.
                hr.data = new {  model.RepairInfoId, log.RepairLogId };
            }

            return hr;
        }

        public HandlerResult<RepairInfo> AddPic(int Id,int LogId)
        {
            if (GetAuth() == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }

            // Only the first file in the request is examined and saved; any further files are
            // ignored.
            var httpFiles = HttpContext.Current.Request.Files;

            if (httpFiles.Count == 0)
            {
                hr.state = -1;
                hr.msg = "未找到图片";
                return hr;
            }

            // If ImgUpload is set to img, the web path becomes /img/Repair/ followed by the
            // current date as yyyyMMdd and a slash, and MapPath turns that into the folder on
            // disk.
            var path = string.Format("/{0}/Repair/{1}/",
                 ConfigurationManager.AppSettings["ImgUpload"].ToString(), DateTime.Now.ToString("yyyyMMdd"));

            //物理路径
            var serverPath = HttpContext.Current.Server.MapPath("~" + path);

            //获取文件拓展名
            string extension = Path.GetExtension(httpFiles[0].FileName).ToLower();
            // The comparison uses the lowercased extension, so .JPG passes. Any other extension
            // returns state -1 with no message and nothing saved.
            if (extension == ".jpg" ||
                extension == ".png" ||
                extension == ".jpeg" ||
                extension == ".gif")
            {
                // The generated name is a 17-digit millisecond timestamp plus a 32-character hex
                // Guid, 49 characters in all, so two uploads in the same millisecond still get
                // different names.
                using (var db = new WelveNixDB())
                {
                    //上传文件名
                    var imgname = DateTime.Now.ToString("yyyyMMddHHmmssfff") + Guid.NewGuid().ToString("N");

                    //如果没有文件夹就创建
                    if (!Directory.Exists(serverPath))
                    {
                        Directory.CreateDirectory(serverPath);
                    }

                    //保存图片
                    httpFiles[0].SaveAs(serverPath + imgname + ".jpg");

                    // The same URL is recorded twice: once against the request in RepairPic and
                    // once against the log entry in RepairLogPic, using the two ids returned by
                    // Post.
                    RepairPic pic = new RepairPic();
                    pic.AddTime = DateTime.Now;
                    pic.ImgUrl = path + imgname + ".jpg";
                    pic.RepairInfoId = Id;
                    pic.CreateAndFlush(db);


                    RepairLogPic picLog = new RepairLogPic();
                    picLog.ImgUrl = pic.ImgUrl;
                    picLog.AddTime = pic.AddTime;
                    picLog.RepairLogId = LogId;
                    picLog.CreateAndFlush(db);


                }
                hr.state = 1;
                return hr;
            }
            else
            {
                hr.state = -1;
                return hr;
            }
        }

        /// <summary>
        /// Takes a raw state number from the client. State 3 must come with a cost, and for other
        /// states a null cost leaves the stored cost unchanged.
        /// </summary>
        public HandlerResult<RepairInfo> ChangeState(int RepairInfoId,int StateId,decimal? RepairCost)
        {
            long? EmployeeInfoId = GetAuth();

            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }

            using (var db = new WelveNixDB())
            {
                var model = db.RepairInfo.Where(s => s.RepairInfoId == RepairInfoId
                && (s.EmployeeInfoId == EmployeeInfoId || s.RepairerId == EmployeeInfoId))
                    .FirstOrDefault();

                if (model == null)
                {
                    hr.state = -1;
                    hr.msg = "无操作权限";
                    return hr;
                }
                // The cost is set on the loaded row before the state 3 check, but that rejection
                // returns before UpdateAndFlush is called.
                if(RepairCost != null)
                {
                    model.RepairCost = RepairCost;
                }
                if(StateId==3 && RepairCost == null)
                {
                    hr.state = -1;
                    hr.msg = "维修费用为金额";
                    return hr;
                }
                model.RepairStateId = StateId;
                model.UpdateAndFlush(db);

                hr.state = 1;
                return hr;
            }
        }

        /// <summary>
        /// 提交维修报告
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public HandlerResult<RepairInfo> RepairReport(RepairInfo model)
        {
            long? EmployeeInfoId = GetAuth();

            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }

            // A request with no RepairInfoId is rejected before any database work.
            if (model.RepairInfoId == null)
            {
                hr.msg = "网络错误!";
                hr.state = -1;
                return hr;
            }
            

            // Unlike Get and ChangeState, the lookup matches only RepairerId, so the submitter
            // cannot file a report on their own request; a missing or someone else's row returns
            // the same message as a missing id.
            using (var db = new WelveNixDB())
            {
                //将维修服务模块状态改为服务完成
                var models= db.RepairInfo.Where(s => s.RepairInfoId == model.RepairInfoId && s.RepairerId == EmployeeInfoId).FirstOrDefault();
                if (models == null)
                {
                    hr.msg = "网络错误!";
                    hr.state = -1;
                    return hr;
                }
                models.RepairReport = model.RepairReport;
                // State 5 is written here, and the message link below is built after this
                // assignment, so it carries that state.
                models.RepairStateId = 5;
                models.RepairTime = DateTime.Now;
                models.UpdateAndFlush(db);

                //向消息表写入一条新数据
                WelveNix.DBModel.Msg.MsgInfo msg = new WelveNix.DBModel.Msg.MsgInfo();

                msg.AddTime = DateTime.Now;
                msg.IsRead = false;
                msg.MsgContent = "您的报修单已被处理，请前往查看!";
                msg.MsgTypeId = 5;
                msg.ToId = models.EmployeeInfoId;
                // The link is assembled from the updated row, so its RepairStateId parameter is 5,
                // and EmployeeInfoId is the submitter, who also receives the message through ToId.
                msg.MsgLink = "/pages/baogao/index?eid=" + models.RepairInfoId + "&isCheck=true&RepairStateId=" + models.RepairStateId + "&EmployeeInfoId=" + models.EmployeeInfoId;
                msg.CreateAndFlush(db);

                hr.state = 1;
                return hr;
            }
        }

        /// <summary>
        /// Follows the AddPic flow but stores files under Repair/Report/ and writes a single
        /// RepairReportPic row by request id, the table GetReport reads; no log row is written.
        /// </summary>
        public HandlerResult<RepairInfo> AddReportPic(int Id)
        {
            if (GetAuth() == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }

            var httpFiles = HttpContext.Current.Request.Files;
            if (httpFiles.Count == 0)
            {
                hr.state = -1;
                hr.msg = "未找到图片";
                return hr;
            }

            var path = string.Format("/{0}/Repair/Report/{1}/",
                 ConfigurationManager.AppSettings["ImgUpload"].ToString(), DateTime.Now.ToString("yyyyMMdd"));

            //物理路径
            var serverPath = HttpContext.Current.Server.MapPath("~" + path);

            //获取文件拓展名
            string extension = Path.GetExtension(httpFiles[0].FileName).ToLower();
            if (extension == ".jpg" ||
                extension == ".png" ||
                extension == ".jpeg" ||
                extension == ".gif")
            {
                using (var db = new WelveNixDB())
                {
                    //上传文件名
                    var imgname = DateTime.Now.ToString("yyyyMMddHHmmssfff") + Guid.NewGuid().ToString("N");

                    //如果没有文件夹就创建
                    if (!Directory.Exists(serverPath))
                    {
                        Directory.CreateDirectory(serverPath);
                    }

                    //保存图片
                    httpFiles[0].SaveAs(serverPath + imgname + ".jpg");

                    RepairReportPic pic = new RepairReportPic();
                    pic.AddTime = DateTime.Now;
                    pic.ImgUrl = path + imgname + ".jpg";
                    pic.RepairInfoId = Id;
                    pic.CreateAndFlush(db);

                }
                hr.state = 1;
                return hr;
            }
            else
            {
                hr.state = -1;
                return hr;
            }
        }

        /// <summary>
        /// Put and Delete add no login check of their own and pass straight to the base class.
        /// </summary>
        public override HandlerResult<RepairInfo> Put(long id, RepairInfo model)
        {
            return base.Put(id, model);
        }

        public override HandlerResult<RepairInfo> Delete(long id)
        {
            return base.Delete(id);
        }
        /// <summary>
        /// 获取所有含社区的城市
        /// </summary>
        /// <returns></returns>
        public HandlerResult<RepairInfo> CityList()
        {
            // Unlike the city list inside Get, no DeleteTime filter is applied here, and only the
            // city id and name are projected.
            if (GetAuth() == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }

            using (var db = new WelveNixDB())
            {
                hr.state = 1;
                hr.data = db.CityInfo
                .Select(s => new
                {
                    s.CityId,s.CityName
                }).ToArray();
            }

            return hr;
        }
    }
}
