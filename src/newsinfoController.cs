/*
 * Serves news records. Paged listing is returned as a hand-built JSON string with a total count,
 * and listing by classify goes through the MVC Json helper. Add, update and delete take JSON from
 * the request, pass newsInfo objects to newsinfoMgr, and report the outcome as a ResultMessages.
 * Add and update stamp the current server time and turn the content's |[| and |]| markers back
 * into angle brackets, and add also records the session username as owner. A separate action
 * stores one uploaded file under a timestamped name.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using Model;
using BLL;
using System.Web.Script.Serialization;
namespace Controllers
{
    public class newsinfoController : Controller
    {
        newsinfoMgr newsinfoMgr = new newsinfoMgr();

        //获取新闻
        public ActionResult FindAllByPage_newsinfo(string start, string limit,string fields,string query)
        {
            IList<newsInfo> newsinfo = newsinfoMgr.FindAllByPage_newsinfo(start,limit,fields,query);
            CJson cjon = new CJson();
            // The "array name" carries the count: ToJsonString wraps it as {"…":[, so a count of
            // 42 yields {"totalCount":42,"data":[{...},...]}.
            string jsMessage = cjon.ToJsonString<newsInfo>("totalCount\":" + newsinfoMgr.GetRecordCount_newsinfo(fields,query) + ",\"data", newsinfo);
            return Content(jsMessage);

        }
        public ActionResult FindNewsinfoByClassify(string classify)
        {
            IList<newsInfo> newsinfo = newsinfoMgr.FindNewsinfoByClassify(classify);
            return Json(newsinfo);
        
        }
        //添加新闻
       [AcceptVerbsAttribute(HttpVerbs.Post)]
        public ActionResult Add_newsinfo(string json)
        {
            ResultMessages resultMsg = new ResultMessages();
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            newsInfo news = serializer.Deserialize<newsInfo>(json);
            // The timestamp is always set here on the server, replacing any newstime sent by the
            // client.
            news.newstime = System.DateTime.Now.ToString();
            string con = news.newscontent;
            // Restores markup, e.g. "|[|p|]|" becomes "<p>". newscontent must be present, because
            // this runs outside the try block, so a null value raises instead of yielding the
            // failure message.
            con = con.Replace("|[|","<").Replace("|]|",">");
            news.newscontent = con;
            try
            {
                // The owner comes from the login session; without Session["username"] this throws,
                // and the add is reported as failed.
                news.newsowner = Session["username"].ToString();
                newsinfoMgr.Add_newsinfo(news);
                resultMsg.Message = "添加成功";
                resultMsg.Result = true;
            }
            catch
            {
                resultMsg.Message = "添加失败";
                resultMsg.Result = false;
            }
            return Json(resultMsg);
        }
        //修改新闻
       [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult Update_newsinfo(string json)
        {
            ResultMessages resultMsg = new ResultMessages();
            resultMsg.Message = "";
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            newsInfo news = serializer.Deserialize<newsInfo>(json);
           news.newstime = System.DateTime.Now.ToString();
            string con = news.newscontent;
            con = con.Replace("|[|", "<").Replace("|]|", ">");
            news.newscontent = con;
            try
            {
                // newsowner is not set here, so whatever the request carried is passed on
                // unchanged.
                newsinfoMgr.Update_newsinfo(news);
                resultMsg.Message = "修改成功";
                resultMsg.Result = true;
            }
            catch
            {
                resultMsg.Message = "修改失败";
                resultMsg.Result = false;
            }
            return Json(resultMsg);
        }
        //删除新闻
       [AcceptVerbsAttribute(HttpVerbs.Post)]
        public ActionResult Del_newsinfo(string json)
        {
            ResultMessages resultMsg = new ResultMessages();
            resultMsg.Message = "";
            // Items are deleted one by one in array order. An empty array leaves Result false and
            // Message empty.
            List<newsInfo> list = (List<newsInfo>)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(List<newsInfo>));
            for (int i = 0; i < list.Count; i++)
            {
                newsInfo news = list[i];
                try
                {
                    // A false return is turned into an exception so that it shares the catch path
                    // with real errors.
                    if (!newsinfoMgr.Del_newsinfo(news)) throw new InvalidOperationException();
                    // The i > 0 test is needed because Result starts false, so the first success
                    // must be allowed to set it. For the sequence ok, fail, ok, the final reply is
                    // 删除失败.
                    if (i > 0 && !resultMsg.Result) continue; //前面的失败不被覆盖
                    resultMsg.Message = "删除成功";
                    resultMsg.Result = true;
                }
                catch
                {
                    resultMsg.Message = "删除失败";
                    resultMsg.Result = false;
                }
            }
            return Json(resultMsg);
        }
        //添加文件
       [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult AddFiles_newsinfo(FormCollection collection)
        {
            ResultMessages resultMsg = new ResultMessages();
            // Only the first file in the request is handled; any others are ignored.
            HttpPostedFileBase File = Request.Files.Count > 0 ? Request.Files[0] : null;
            string name = "";
            if (File != null && File.ContentLength > 0)
            {
                string fn = File.FileName;
                //得到文件绝对路径
                string fnPath = Server.MapPath("/UploadFile/");
                 // The stored name is a 17-digit timestamp down to milliseconds plus the original
                 // extension with its dot, such as ".jpg". A file name without a dot gets no
                 // extension.
                 name = DateTime.Now.ToString("yyyyMMddHHmmssfff") + (fn.LastIndexOf(".") >= 0 ? fn.Substring(fn.LastIndexOf(".")) : "");
                File.SaveAs(fnPath + name);
            }
            // The reply is written straight to the response as a script-style literal, and
            // returning null adds nothing more. success is 'true' even when no file was saved, in
            // which case fn is empty.
            Response.Write("{success:'true',fn:'"+name+"'}");
             return null;
        }
    }
    
}
