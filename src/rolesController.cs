/*
 * Exposes role records through rolesMgr: it lists all roles, adds or updates one role read from a
 * JSON body, and deletes every role in a JSON array. Each change replies with a ResultMessages.
 * Add and update report failure only when the manager throws.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using BLL;
using Model;
using System.Web.Script.Serialization;
namespace Controllers
{
    public class rolesController : Controller
    {
        rolesMgr rolesMgr = new rolesMgr();


        //获取所有角色
        public ActionResult FindAll_roles()
        {
                    IList<roles> roles = rolesMgr.FindAll_roles();
                    return Json(roles);
        }


        //添加角色
        [AcceptVerbsAttribute(HttpVerbs.Post)]
        public ActionResult Add_roles(string jsJson)
        {

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            Model.roles roles = serializer.Deserialize<roles>(jsJson);
            ResultMessages resultMsg = new ResultMessages();
            try
            {
                rolesMgr.Add_roles(roles);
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

        //删除角色
        [AcceptVerbsAttribute(HttpVerbs.Post)]
        public ActionResult Del_roles(string jsJson)
        {
            ResultMessages resultMsg = new ResultMessages();
            // An empty array replies with Result false and Message null.
            List<Model.roles> list = (List<roles>)Newtonsoft.Json.JsonConvert.DeserializeObject(jsJson, typeof(List<roles>));
                for (int i = 0; i < list.Count; i++)
                {
                    Model.roles user = list[i];
                    // Del_roles is the left operand, so it runs for every item even after a
                    // failure. Success needs this deletion and every earlier one to succeed, so
                    // the results true, false, true end in 删除失败. An exception from Del_roles is
                    // not caught here.
                    if (rolesMgr.Del_roles(user) && (i == 0 || resultMsg.Result))
                    {
                        resultMsg.Message = "删除成功";
                        resultMsg.Result = true;
                    }
                    else
                    {
                        resultMsg.Message = "删除失败";
                        resultMsg.Result = false;
                    }
                }
                return Json(resultMsg);
        }


        //修改角色
        [AcceptVerbsAttribute(HttpVerbs.Post)]
        public ActionResult Update_roles(string jsJson)
        {

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            Model.roles fun = serializer.Deserialize<roles>(jsJson);
            ResultMessages resultMsg = new ResultMessages();
            try
            {
                rolesMgr.Update_roles(fun);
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
