/*
 * Exposes menu function entries through userfunMgr: it lists them all, adds or updates one entry
 * read from a JSON body, and deletes every entry in a JSON array, replying with ResultMessages.
 * None of these actions carries an AcceptVerbs attribute.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using BLL;
using Model;
using System.Web.Script.Serialization;
namespace Controllers
{
    public class userfunController : Controller
    {
        userfunMgr userfunMgr = new userfunMgr();
        public ActionResult FindAll_userfun()
        {
                IList<userfun> fun = userfunMgr.FindAll_userfun();
                return Json(fun);
        }


        //添加菜单
        public ActionResult Add_userfun(string jsJson)
        {

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // Add and update treat only a thrown exception from the manager as a failure; their
            // return values are not checked.
            userfun fun = serializer.Deserialize<userfun>(jsJson);
            ResultMessages resultMsg = new ResultMessages();
            try
            {
                userfunMgr.Add_userfun(fun);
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

        //删除菜单
        public ActionResult Del_userfun(string jsJson)
        {
            ResultMessages resultMsg = new ResultMessages();
            List<userfun> list = (List<userfun>)Newtonsoft.Json.JsonConvert.DeserializeObject(jsJson, typeof(List<userfun>));
            // Starts true, so an empty array reports 删除成功.
            bool deleted = true;
            for (int i = 0; i < list.Count; i++)
            {
                userfun fun = list[i];
               // The call comes before && so that every entry is attempted even after a failure.
               // deleted stays true only if every call returns true, so the results true, false,
               // true give false.
               deleted = userfunMgr.Del_userfun(fun) && deleted;
            }
            resultMsg.Message = deleted ? "删除成功" : "删除失败";
            resultMsg.Result = deleted;
            return Json(resultMsg);
        }


        //修改菜单
        public ActionResult Update_userfun(string jsJson)
        {

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            userfun fun = serializer.Deserialize<userfun>(jsJson);
            ResultMessages resultMsg = new ResultMessages();
            try
            {
                userfunMgr.Update_userfun(fun);
                resultMsg.Message = "保存成功";
                resultMsg.Result = true;
            }
            catch
            {
                resultMsg.Message = "保存失败";
                resultMsg.Result = false;
            }
            return Json(resultMsg);

        }

    }
}
