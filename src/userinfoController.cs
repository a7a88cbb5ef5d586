/*
 * Handles user accounts through userinfoMgr: login and logout, listing and lookup, add, update,
 * delete and password change. On a match, Login fills the session keys currentUserID, username,
 * userpwd and role. Other actions read username to find the current user, and rolefunController's
 * getMenu reads role. Passwords are set to null on records before they are sent back.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using BLL;
using Model;
using System.Web.Script.Serialization;
using CJ_DBOperater;
namespace Controllers
{
    public class userinfoController : Controller
    {
        userinfoMgr userinfoMgr = new userinfoMgr();
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult Login(string userid, string password)
        {
            ResultMessages resultMsg = new ResultMessages();
            userinfo result_user = userinfoMgr.FindById_userinfo(userid);
            // The trimmed stored password must equal PwdSecurity of the trimmed input. An unknown
            // user and a wrong password get the same failure message.
            if (result_user != null && result_user.password.Trim() == ZENRERIX.PwdSecurity(password.Trim()))
            {
                Session["currentUserID"] = result_user.userid;
                // username holds the id as the client typed it, while currentUserID holds the one
                // from the stored record.
                Session["username"] = userid;
                Session["userpwd"] = result_user.password.Trim();
                Session["role"] = result_user.roleid.ToString().Trim();
                result_user.logintime = System.DateTime.Now.ToString();
                // Records the login time; the return value of the update is not checked.
                userinfoMgr.Update_userinfo(result_user);
                resultMsg.Message = "登录成功！";
                resultMsg.Result = true;
            }
            else
            {
                resultMsg.Message = "登录失败，请您检查用户名和密码是否正确！";
                resultMsg.Result = false;
            }
            return Json(resultMsg);
        }
        //退出登录
        public ActionResult Logout()
        {
            ResultMessages resultMsg = new ResultMessages();
            // Clears every session key, so actions that read Session["username"] afterwards throw
            // until the next login. The reply leaves Message null.
            Session.Clear();
            resultMsg.Result = true;
            return Json(resultMsg);
        }


        //获取所有用户
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult FindAll_userinfo()
        {
            IList<userinfo> users = userinfoMgr.FindAll_userinfo();
            foreach (userinfo user in users) user.password = null; //密码不发给浏览器
            return Json(users);
        }
        //删除用户
        [AcceptVerbsAttribute(HttpVerbs.Post)]
        public ActionResult Del_userinfo(string json)
        {
            ResultMessages resultMsg = new ResultMessages();
            List<userinfo> list = (List<userinfo>)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(List<userinfo>));
            for (int i = 0; i < list.Count; i++)
            {
                userinfo user = list[i];
                // Every deletion is attempted, and success is reported only if this one and all
                // earlier ones succeeded. Exceptions from Del_userinfo are not caught.
                if (userinfoMgr.Del_userinfo(user) && (i == 0 || resultMsg.Result))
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
        //通过身份证号查找用户
        public ActionResult FindById_userinfo(string userid)
        {
            ResultMessages resultMsg = new ResultMessages();
            userinfo user = userinfoMgr.FindById_userinfo(userid);
            if (user != null)
            {
                resultMsg.Message = "获取用户数据成功";
                resultMsg.Result = true;
                user.password = null;
                resultMsg.Data = user;
            }
            else
            {
                resultMsg.Message = "获取用户数据失败";
                resultMsg.Result = false;
            }
            return Json(resultMsg);
        }
        //获取当前用户信息
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult FindCurrentUser_userinfo()
        {
            // Requires a logged-in session: a missing username throws here, outside any try.
            userinfo curUser = userinfoMgr.FindById_userinfo(Session["username"].ToString());
            IList<userinfo> users = new List<userinfo>();
            if (curUser != null) curUser.password = null;
            // The list always has one element, which is null when no record matches.
            users.Add(curUser);
            return Json(users);
        }

        //修改用户
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult Update_userinfo(string json)
        {

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            userinfo user = serializer.Deserialize<userinfo>(json);
            ResultMessages resultMsg = new ResultMessages();
            try
            {

                userinfoMgr.Update_userinfo(user);
                // Keeps the session username in step when the edited record is the logged-in
                // user's own.
                if (user.userid == Session["currentUserID"] as string)
                    Session["username"] = user.userid;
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

        //添加用户
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult Add_userinfo(string json)
        {

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            userinfo user = serializer.Deserialize<userinfo>(json);
            ResultMessages resultMsg = new ResultMessages();
            user.createtime = System.DateTime.Now.ToString();
            // Every new user starts with the same fixed password passed through PwdSecurity,
            // replacing any password in the request.
            user.password = ZENRERIX.PwdSecurity("123456");
            try
            {
                userinfoMgr.Add_userinfo(user);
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

        //修改密码
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult ChangePwd_userinfo(string oldPwd, string newPwd)
        {
            ResultMessages resultMsg = new ResultMessages();
            try
            {
                // A missing session or an unknown user throws here and ends in the generic failure
                // message from the catch.
                userinfo user = userinfoMgr.FindById_userinfo(Session["username"].ToString());
                // Unlike Login, neither side is trimmed in this check. newPwd is trimmed before
                // PwdSecurity, so surrounding spaces are not saved.
                if (user.password == ZENRERIX.PwdSecurity(oldPwd)) //匹配原始密码
                {
                    user.password = ZENRERIX.PwdSecurity(newPwd.Trim());
                    if (userinfoMgr.Update_userinfo(user))
                    {
                        resultMsg.Message = "密码修改成功，正在转向登录....";
                        resultMsg.Result = true;
                    }
                    else
                    {
                        resultMsg.Message = "密码修改失败，请重试！";
                        resultMsg.Result = false;
                    }
                }
                else
                {
                    resultMsg.Message = "原始密码错误，请确认！";
                    resultMsg.Result = false;
                }
            }
            catch
            {
                resultMsg.Message = "密码修改失败，请重新操作！";
                resultMsg.Result = false;
            }
            return Json(resultMsg);
        }

    }
}
