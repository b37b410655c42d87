/*
 * Serves as a generic Web API controller base that gives list, get, create, update and delete
 * actions over one entity type, plus helpers for login checks, file upload and filling objects
 * from request data. The actions reach the entity's data methods by reflection on tModel, and each
 * action opens its own tDB context in a using block. All outcomes go into the single hr field:
 * GetAuth and the message helpers write state and msg into it, and every action returns it. Post
 * and Put call the BeforeCreate and BeforeUpdate hooks first, and a subclass can set hr.state to
 * -1 there to stop the save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.IO;
using System.Configuration;
using WelveNix.BLL;
using BraraVik.Web;
using BraraVik;
using System.Data.Entity;
using System.Reflection;
using WelveNix.DBModel;
using System.Web.Http.Controllers;
using WelveNix.DBModel.Employee;
using System.Data.SqlClient;

namespace WelveNix.WebAPI
{
    /// <summary>
    /// tDB needs a parameterless constructor because each action creates a fresh context with new
    /// tDB(); tModel must derive from BaseDB over itself and that context type.
    /// </summary>
    public class BaseWebAPI<tModel, tSC, tDB> : ApiController
        where tModel : BaseDB<tModel, tDB>, new()
        where tSC : BaseSC, new()
        where tDB : DbContext, new()
    {

        /// <summary>
        /// Result object shared by every method on this instance; state and msg set in one call
        /// stay set when a later call returns it, unless they are overwritten.
        /// </summary>
        internal HandlerResult<tModel> hr = new HandlerResult<tModel>();
        /// <summary>
        /// Cached once so the actions can look up tModel's data methods by name through reflection.
        /// </summary>
        Type modelType;
        public BaseWebAPI()
        {
            modelType = typeof(tModel);

        }

        /// <summary>
        /// Returns the login cookie's EmployeeInfoId only when the cookie exists and Valid()
        /// passes; otherwise it sets hr.state to -2 with a login message and returns null. The
        /// actions below then call ErrorMsg, which replaces that state with -1.
        /// </summary>
        public long? GetAuth()
        {
            WXUserInfo uif = WXBLL.GetCookie();
            if (uif == null)
            {
                hr.state = -2;
                hr.msg = "请登录";
                return null;
            }
            else
            {
                if (uif.Valid())
                {
                    return uif.EmployeeInfoId;
                }
                else
                {
                    hr.state = -2;
                    hr.msg = "请登录";
                    return null;
                }
            }


        }

        /// <summary>
        /// Returns the employee cookie's UserId as a number, or null with hr.state -1 when there is
        /// no cookie; long.Parse throws FormatException if UserId is not numeric.
        /// </summary>
        public long? GetAuthEmployee()
        {
            BraraVik.BaseUserInfo uif = WelveNix.BLL.EmployeeBLL.GetCookieEmployeeInfo();
            if (uif == null)
            {
                hr.state = -1;
                hr.msg = "权限不够";
                return null;

            }

            return long.Parse(uif.UserId);
        }

        /// <summary>
        /// Same lookup and same result as GetAuthEmployee, from the same employee cookie.
        /// </summary>
        public long? GetAuthTollStation()
        {


            BraraVik.BaseUserInfo uif = WelveNix.BLL.EmployeeBLL.GetCookieEmployeeInfo();
            if (uif == null)
            {
                hr.state = -1;
                hr.msg = "权限不够";
                return null;

            }

            return long.Parse(uif.UserId);
        }

        /// <summary>
        /// Finds the public static CountAll and SearchAll methods on tModel, inherited ones
        /// included through FlattenHierarchy, and calls both with the criteria and one new context.
        /// total is the count cast to int; rows is null if SearchAll returns something that is not
        /// an IList&lt;tModel&gt;.
        /// </summary>
        public virtual HandlerResult<tModel> List(tSC sc)
        {
            var loginId = GetAuth();
            if (loginId == null)
            {
                return ErrorMsg("未登录");
            }

            var countMethod = modelType.GetMethod("CountAll", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            var searchMethod = modelType.GetMethod("SearchAll", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            using (var dbContext = new tDB())
            {
                hr.total = (int)countMethod.Invoke(null, new object[] { sc, dbContext });
                hr.rows = searchMethod.Invoke(null, new object[] { sc, dbContext }) as IList<tModel>;

            }
            hr.state = 1;
            hr.msg = "成功";

            return hr;
        }

        /// <summary>
        /// Loads one record with FindByPrimaryKey, passing the id as a string. state is set to 1
        /// even when nothing matches, and in that case rows holds a single null entry.
        /// </summary>
        public virtual HandlerResult<tModel> Get(long id)
        {
            var loginId = GetAuth();
            if (loginId == null)
            {
                return ErrorMsg("未登录");
            }
            var method = modelType.GetMethod("FindByPrimaryKey", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);

            using (var dbContext = new tDB())
            {
                hr.state = 1;
                hr.rows = new List<tModel>() { method.Invoke(null, new object[] { id.ToString(), dbContext }) as tModel };
                return hr;
            }
        }

        /// <summary>
        /// Runs BeforeCreate, then calls the model's own CreateAndFlush instance method with the
        /// same context and returns the model as the only row. If the hook sets hr.state to -1,
        /// nothing is saved and that hr is returned unchanged.
        /// </summary>
        public virtual HandlerResult<tModel> Post(tModel model)
        {

            var loginId = GetAuth();
            if (loginId == null)
            {
                return ErrorMsg("未登录");
            }
            var method = modelType.GetMethod("CreateAndFlush", BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);

            using (var dbContext = new tDB())
            {
                BeforeCreate(this.RequestContext, hr, model, dbContext);
                if (hr.state == -1)
                {
                    return hr;
                }

                method.Invoke(model, new object[] { dbContext });

                hr.state = 1;
                hr.rows = new List<tModel>() { model };
                return hr;
            }

        }


        /// <summary>
        /// 保存之前的事件
        /// </summary>
        /// <param name="context">请求接收的上下文</param>
        /// <param name="hr">返回等待返回参数</param>
        /// <param name="model">保存的model</param>
        /// <param name="dbContext">m</param>
        protected virtual void BeforeCreate(HttpRequestContext context, HandlerResult<tModel> hr, tModel model, tDB dbContext)
        {
        }

        /// <summary>
        /// 保存之前的事件
        /// </summary>
        /// <param name="context">请求接收的上下文</param>
        /// <param name="hr">返回等待返回参数</param>
        /// <param name="model">保存的model</param>
        /// <param name="dbContext">m</param>
        protected virtual void BeforeUpdate(HttpRequestContext context, HandlerResult<tModel> hr, tModel newModel, tModel oldModel, tDB dbContext)
        {
        }

        /// <summary>
        /// Saves one posted file under UploadDir/category/type/yyyyMMdd/ with a timestamp name,
        /// writes an UploadLog row, and returns the public URL in hr.data. name picks a file by
        /// form key, and an empty string takes the first file. type must be a key of the extension
        /// table; images also get size checks and an optional thumbnail. Each failed check sets
        /// state -1 and returns before the file is saved.
        /// </summary>
        internal HandlerResult<tModel> UploadFile(string category, string type, string name, long? UserId)
        {
            string pageName = string.Empty;
            //获取系统配置中的上传路径，类别路径，下载路径
            string dirPath = ConfigurationManager.AppSettings["UploadDir"] + category + "/";
            string urlPath = ConfigurationManager.AppSettings["UploadUrl"] + category + "/";
            // Maps each allowed type to its comma-separated, lowercase extensions without dots,
            // which are matched later against the file's extension.
            System.Collections.Hashtable hash = new System.Collections.Hashtable();
            hash.Add("image", "gif,jpg,jpeg,png,bmp");
            hash.Add("flash", "swf,flv");
            hash.Add("media", "swf,flv,mp3,wav,wma,wmv,mid,avi,mpg,asf,rm,rmvb");
            hash.Add("video", "flv,mp4");
            hash.Add("file", "wps,et,dps,doc,docx,xls,xlsx,ppt,txt,zip,rar,gz,bz2,pdf");
            // 100 × 1024 × 1024 = 104,857,600 bytes, compared with the input stream length.
            int filesizeLimit = 1024 * 1024 * 100;//默认100M

            HttpPostedFile postedFile = null;
            var context = HttpContext.Current;

            if (context.Request.Files.Count <= 0)
            {
                hr.state = -1;
                hr.msg = "没有要上传的文件";
                return hr;
            }

            if (name == string.Empty)
            {
                //从request.files 
                postedFile = context.Request.Files[0];
            }
            else
            {
                // Exact key match; a missing key is reported like an empty request instead of
                // throwing.
                var hasKey = context.Request.Files.AllKeys.FirstOrDefault(t => t == name);

                if (hasKey == null)
                {
                    hr.state = -1;
                    hr.msg = "没有要上传的文件";
                    return hr;
                }
                postedFile = context.Request.Files[name];
            }
           //判断上传文件内容是否为0
            if (postedFile.ContentLength == 0)
            {
                hr.state = -1;
                hr.msg = "要上传的内容长度为0";
                return hr;
            }
            // Turns the configured virtual path into a physical one, while urlPath keeps the
            // virtual form for the returned link.
            dirPath = context.Server.MapPath(dirPath);
            //如果不存在则创建
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            //判断类别路径的正确性
            if (!hash.ContainsKey(type))
            {
                hr.state = -1;
                hr.msg = "目录名不正确。";
                return hr;
            }
            //得到上传文件的名称
            string fileName = postedFile.FileName;
            //得到上传文件的扩展名
            string fileExt = Path.GetExtension(fileName).ToLower();
            if (postedFile.InputStream == null || postedFile.InputStream.Length > filesizeLimit)
            {
                hr.state = -1;
                hr.msg = "上传文件大小超过限制(单张照片大小不得超过1M)。";
                return hr;
            }
            // fileExt keeps its leading dot, so Substring(1) drops it: Photo.JPG gives .jpg, then
            // jpg, which is in the image list. A file without an extension fails on IsNullOrEmpty
            // before Substring runs.
            if (String.IsNullOrEmpty(fileExt) || Array.IndexOf(((String)hash[type]).Split(','), fileExt.Substring(1).ToLower()) == -1)
            {
                hr.state = -1;
                hr.msg = "上传文件扩展名是不允许的扩展名。\n只允许" + ((String)hash[type]) + "格式。";
                return hr;
            }

            //注意：一定检查完之后再设置路径
            dirPath += type + "/";
            urlPath += type + "/";
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            //根据日期再生成文件夹,图片是按天来分文件夹的
            string ymd = DateTime.Now.ToString("yyyyMMdd", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            dirPath += ymd + "/";
            urlPath += ymd + "/";
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            //得到新文件名
            string newFileName = DateTime.Now.ToString("yyyyMMddHHmmss_ffff", System.Globalization.DateTimeFormatInfo.InvariantInfo) + fileExt;
            // Same timestamp as the original with thum before the extension, so a stamp S with
            // .png gives Sthum.png beside S.png in the same folder.
            string newFileNameThum = DateTime.Now.ToString("yyyyMMddHHmmss_ffff", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "thum" + fileExt;

            string filePath = dirPath + newFileName;
            string filePathThum = dirPath + newFileNameThum;

            int width = 0;
            int height = 0;

            // Only images are decoded and size-checked; other types are saved as they arrive.
            if (type == "image")
            {
                // 允许的尺寸
                string sizes = RequestHelper.GetString("allowImageSizes", "");
                // allowDiff is the tolerance in pixels, in either direction, for each size check,
                // and it is 10 when the request gives none.
                int? ci = RequestHelper.GetInt("allowDiff", 10);

                //允许尺寸字符串是否能正确转为数组
                string[] sizeArr = sizes.Split(',');
                // allowImageSizes is a flat list of width,height pairs in which * accepts any
                // value. An empty value splits to a single item, which skips the loop so any size
                // passes; an odd count above one is rejected.
                if (sizeArr.Length > 1 && sizeArr.Length % 2 != 0)
                {
                    hr.state = -1;
                    hr.msg = "允许的尺寸初始化数据不正确";
                    return hr;
                }
                System.Drawing.Bitmap img = new System.Drawing.Bitmap(postedFile.InputStream);

                //获取照片的宽度
                width = img.Width;
                //获取照片的高度
                height = img.Height;

                //已释放图片资源。
                img.Dispose();

                bool bWidthIsOk = true;
                bool bHeightIsOk = true;

                string widths = "";
                string heights = "";
                // Tries each pair in order and stops at the first pair where both sides fit. With
                // 800,600,*,300, allowDiff 10 and an 810x300 image, the first pair's width is
                // within 10 but its height is 300 off, so 600 is recorded; the second pair accepts
                // any width and its height matches, so the loop breaks and the upload passes.
                for (int i = 0; i < sizeArr.Length - 1; i += 2)
                {
                    //任一组尺寸符合即可
                    bWidthIsOk = true;
                    bHeightIsOk = true;
                    string wType = sizeArr[i];
                    string hType = sizeArr[i + 1];

                    if (wType != "*")
                    {
                        if (Math.Abs(width - int.Parse(wType)) > ci)
                        {
                            widths += wType + ",";
                            bWidthIsOk = false;
                            // A width miss skips the height check for this pair, so only the width
                            // gets recorded.
                            continue;
                        }
                        else
                        {
                            bWidthIsOk = true;
                        }
                    }

                    if (hType != "*")
                    {
                        if (Math.Abs(height - int.Parse(hType)) > ci)
                        {
                            heights += hType + ",";
                            bHeightIsOk = false;
                        }
                        else
                        {
                            bHeightIsOk = true;
                        }
                    }
                    if (bWidthIsOk && bHeightIsOk)
                    {
                        break;
                    }
                }
                // After the loop the flags describe only the last pair tried, while the messages
                // list every width or height that missed across all pairs.
                if (!bWidthIsOk)
                {
                    hr.state = -1;
                    hr.msg = "此处要求的宽度为" + widths + "您的图片宽度为" + width;
                    return hr;
                }
                if (!bHeightIsOk)
                {
                    hr.state = -1;
                    hr.msg = "此处要求的高度为" + heights + "您的图片高度为" + height;
                    return hr;
                }

                // A positive ThumWidth request value makes a thumbnail of that width, passing 0 as
                // the height with resize mode W, and saves it beside the original.
                int? thumWidth = RequestHelper.GetInt("ThumWidth");
                if (thumWidth != null && thumWidth > 0)
                {
                    var newImageThum = BraraVik.Drawing.ImageHelper.MakeThumbnail(postedFile.InputStream, thumWidth.Value, 0, BraraVik.Drawing.ImageHelper.ResizeMode.W);
                    newImageThum.Save(filePathThum);
                    newImageThum.Dispose();
                }
                //上传源文件
                postedFile.SaveAs(filePath);
                img.Dispose();
            }
            else
            {
                //上传源文件
                postedFile.SaveAs(filePath);
            }


            //generage the img addr for easyui upload plugin
            string url = urlPath + newFileName;
            string urlThum = urlPath + newFileNameThum;

            //更新数据库
            using (var tdb = new WelveNixDB())
            {
                var model = new UploadLog();
                model.FilePath = filePath;
                model.FileUrl = url;
                model.FileType = type;
                model.RelCount = 0;
                // Size in megabytes to two decimals, so 1,572,864 bytes divided by 2^20 gives 1.5.
                model.FileSize = Math.Round(Convert.ToDecimal(postedFile.InputStream.Length) / Convert.ToDecimal(Math.Pow(2, 20)), 2);
                model.EmployeeInfoId = UserId;
                model.PageName = pageName;

                // Uses its own WelveNixDB context, not tDB; the file is already on disk before
                // this row is saved.
                model.Create(tdb);
                tdb.SaveChanges();

                hr.state = 1;
                hr.msg = "上传成功";
                
                hr.data = url;

                return hr;
            }
           
        }



        /// <summary>
        /// Method to copy all  the properties and their values from one source object to another target object
        /// </summary>
        /// <param name="sourceObj">Source object</param>
        /// <param name="targetObj">Target object</param>
        public static void CopyObjectValues(object sourceObj, object targetObj)
        {
            if (sourceObj == null)
            {
                return;
            }
            if (targetObj == null)
            {
                return;
            }
            //Gets the type of source object and target object
            Type sourceObjType = sourceObj.GetType();
            Type targetObjType = targetObj.GetType();

            //Get the properties of source object type
            PropertyInfo[] srcPropInfos = sourceObjType.GetProperties();
            // Only null values are skipped, so a partial update keeps existing reference and
            // nullable values. A non-nullable value-type property is still copied even when it
            // holds 0 or false.
            foreach (PropertyInfo srcPropInfo in srcPropInfos)
            {
                //Check whether property can be written to
                PropertyInfo targetPropInfo = targetObjType.GetProperty(srcPropInfo.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                // Names match case-insensitively; properties the target lacks or cannot write are
                // skipped.
                if (targetPropInfo != null)
                {

                    //获得源值
                    object value = srcPropInfo.GetValue(sourceObj, null);
                    if (value == null)
                    {
                        //解决数据库update只更换部分的问题
                        continue;
                    }



                    if (targetPropInfo.CanWrite)
                    {
                        //Assigne source object value to target object
                        targetPropInfo.SetValue(targetObj, value, null);
                    }
                }
            }
        }


        /// <summary>
        /// Loads the stored record, runs BeforeUpdate with both models, copies the incoming
        /// non-null values onto the stored one and calls its UpdateAndFlush, so the loaded entity
        /// is saved rather than the posted object. A missing record returns an error before the
        /// hook runs.
        /// </summary>
        public virtual HandlerResult<tModel> Put(long id, tModel model)
        {
            var loginId = GetAuth();
            if (loginId == null)
            {
                return ErrorMsg("未登录");
            }
            var findMethod = modelType.GetMethod("FindByPrimaryKey", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            var method = modelType.GetMethod("UpdateAndFlush", BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);

            using (var dbContext = new tDB())
            {
                var oldModel = findMethod.Invoke(null, new object[] { id.ToString(), dbContext }) as tModel;
                if (oldModel == null)
                {
                    return ErrorMsg("记录不存在");
                }
                BeforeUpdate(this.RequestContext, hr, model, oldModel, dbContext);
                if (hr.state == -1)
                {
                    return hr;
                }

                CopyObjectValues(model, oldModel);
                method.Invoke(oldModel, new object[] { dbContext });

                hr.state = 1;
                hr.rows = new List<tModel>() { oldModel };
                return hr;
            }
        }

        /// <summary>
        /// Calls the static DeleteByPrimaryKey with the id as a string and isVerify false, then
        /// commits with SaveChanges on the same context.
        /// </summary>
        public virtual HandlerResult<tModel> Delete(long id)
        {
			var loginId = GetAuth();
            if (loginId == null)
            {
                return ErrorMsg("未登录");
            }

            using (var dbContext = new tDB())
            {


                if (hr.state == -1)
                {
                    return hr;
                }

                var method = modelType.GetMethod("DeleteByPrimaryKey", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
                bool isVerify = false;
                method.Invoke(null, new object[] { id.ToString(), isVerify, dbContext });
                dbContext.SaveChanges();
                hr.state = 1;

                return hr;
            }


        }

        /// <summary>
        /// Both helpers overwrite state and msg on the shared hr and return it, leaving any rows or
        /// data already set.
        /// </summary>
        public HandlerResult<tModel> ErrorMsg(string msg)
        {
            hr.state = -1;
            hr.msg = msg;
            return hr;
        }

        public HandlerResult<tModel> SuccessMsg(string msg)
        {
            hr.state = 1;
            hr.msg = msg;
            return hr;
        }

        /// <summary>
        /// Fills o's public properties from request values of the same name, or Name-postfix when
        /// postfix is given (postfix 2 reads Name-2). DefaultWhere is never filled. Absent values
        /// are skipped, except that with isSetBool a Boolean property gets false; nullable ones
        /// count too, since their full name contains Boolean. Values are trimmed by default and
        /// passed as strings to PropertyHelper.SetProperty.
        /// </summary>
        public static void SetSCModelValue(HttpRequestContext context, object o, bool isSetBool, bool isTrimString = true, string postfix = null)
        {
            if (o == null)
            {
                return;
            }

            Type t = o.GetType();
            var proArray = t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            foreach (var item in proArray)
            {
                if (item.Name == "DefaultWhere")
                {
                    continue;
                }
                //在请求中检查参数
                string inputName = item.Name;
                if (postfix != null)
                {
                    inputName = inputName + "-" + postfix;
                }
                string inputValue = RequestHelper.GetString(inputName);

                if (inputValue == null)
                {
                    if (isSetBool && item.PropertyType.FullName.Contains("Boolean"))
                    {
                        inputValue = "false";
                    }
                    else
                    {
                        continue;
                    }


                }

                if (isTrimString)
                {
                    inputValue = inputValue.Trim();
                }

                PropertyHelper.SetProperty(o, item.Name, inputValue);
            }
        }

    }
}
