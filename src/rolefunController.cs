/*
 * Manages grants of menu functions to roles through rolefunMgr. It lists all grants or one role's
 * grants, and applies batch add, update and delete from a JSON array, reporting through
 * ResultMessages. getMenu builds the navigation tree for the role that Login put in the session.
 * It matches that role's grants against every userfun entry and splits the matches into top-level
 * entries (fatherid 0) and children. It then emits a script-style array in which each top-level
 * node carries its children.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using Model;
using BLL;
namespace Controllers
{
    public class rolefunController : Controller
    {
        rolefunMgr rolefunMgr = new rolefunMgr();

        //获取角色权限
        public ActionResult FindAll_rolefun()
        {
           IList< rolefun> rolefun = rolefunMgr.FindAll_rolefun();
            return Json(rolefun);
        }
        //获取角色权限菜单
        public ActionResult FindRoleFun_rolefun(string roleid)
        {
            // int.Parse throws on a null or non-numeric roleid, and nothing here catches it.
            IList<rolefun> rolefun = rolefunMgr.GetRoleMenu(int.Parse(roleid));
           
            return Json(rolefun);
        }
        //添加权限
        [AcceptVerbsAttribute(HttpVerbs.Post)]
        public ActionResult Add_rolefun(string json)
        {
            ResultMessages resultMsg = new ResultMessages();
            resultMsg.Message = "";
            // Only an exception from Add_rolefun counts as a failure, since its return value is
            // not checked. An empty array replies with Result false and an empty Message.
            List<rolefun> list = (List<rolefun>)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(List<rolefun>));
            for (int i = 0; i < list.Count; i++)
            {
                rolefun role = list[i];
                try
                {
                    rolefunMgr.Add_rolefun(role);
                    // The i > 0 guard lets the first item set Result, which starts false; after
                    // any failure, later successes are skipped.
                    if (i > 0 && !resultMsg.Result) continue; //前面的失败不被覆盖
                    resultMsg.Message = "授权成功";
                    resultMsg.Result = true;
                }
                catch
                {
                    resultMsg.Message = "授权失败";
                    resultMsg.Result = false;
                }
            }
            return Json(resultMsg);
        }
        //修改权限
        [AcceptVerbsAttribute(HttpVerbs.Post)]
        public ActionResult Update_rolefun(string json)
        {
            ResultMessages resultMsg = new ResultMessages();
            resultMsg.Message = "";
            List<rolefun> list = (List<rolefun>)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(List<rolefun>));
            for (int i = 0; i < list.Count; i++)
            {
                rolefun role = list[i];
                try
                {
                    rolefunMgr.Update_rolefun(role);
                    if (i > 0 && !resultMsg.Result) continue; //前面的失败不被覆盖
                    resultMsg.Message = "修改成功";
                    resultMsg.Result = true;
                }
                catch
                {
                    resultMsg.Message = "修改失败";
                    resultMsg.Result = false;
                }
            }
            return Json(resultMsg);
        }
        //删除权限
        [AcceptVerbsAttribute(HttpVerbs.Post)]
        public ActionResult Del_rolefun(string json)
        {
            ResultMessages resultMsg = new ResultMessages();
            resultMsg.Message = "";
            List<rolefun> list = (List<rolefun>)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(List<rolefun>));
            for (int i = 0; i < list.Count; i++)
            {
                rolefun role = list[i];
                try
                {
                    // Unlike add and update, a false return from the manager is also treated as a
                    // failure by raising into the catch.
                    if (!rolefunMgr.Del_rolefun(role)) throw new InvalidOperationException();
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

        //获取角色菜单树
        public ActionResult getMenu()
        {
            // A missing or blank role in the session makes the action return null, which gives an
            // empty response.
            if (Session["role"] != null && Session["role"].ToString().Trim().Length > 0)
            {
                IList<rolefun> fAndR = rolefunMgr.GetRoleMenu(int.Parse(Session["role"].ToString()));
                userfunMgr f = new userfunMgr();
                IList<userfun> all = f.FindAll_userfun();
                IList<userfun> father = new List<userfun>();
                IList<userfun> children = new List<userfun>();
                string json = "";
                // Grants are visited in the order GetRoleMenu returns them, and that order becomes
                // the order of the menu nodes.
                foreach (rolefun r in fAndR)
                {
                    foreach (userfun u in all)
                    {
                        if (r.funid == u.funid)
                        {
                            if (u.fatherid == 0)
                            {
                                father.Add(u);
                            }
                            else
                            {
                                children.Add(u);
                            }
                            // Removing the match keeps a repeated grant of the same funid from
                            // adding the entry twice. The break right after it is required,
                            // because continuing a foreach over a List after Remove throws
                            // InvalidOperationException.
                            all.Remove(u);
                            break;
                        }

                    }
                }

                foreach (userfun u in father)
                {
                    // funname is inserted unescaped between single quotes, and the icon class is
                    // "icon-" followed by funno.
                    json += "{text:'" + u.funname.ToString() + "',iconCls:'icon-" + u.funno.ToString() + "'";
                    string jsons = "";
                    foreach (userfun c in children)
                    {
                        // A child is emitted only under a granted parent whose funid equals its
                        // fatherid. Granted children whose parent is not granted never appear.
                        if (c.fatherid == u.funid)
                        {
                            jsons += "{id:'" + c.funno.ToString() + "',text:'" + c.funname.ToString() + "',iconCls:'icon-" + c.funno.ToString() + "',leaf:true},";
                        }

                    }

                    if (jsons != "")
                    {
                        // TrimEnd drops the comma left by the last child. For a parent named Sys
                        // with funno 3 and one child Users with funno 5, the output is
                        // {text:'Sys',iconCls:'icon-3',expanded:true,children:[{id:'5',text:'Users',iconCls:'icon-5',leaf:true}]}.
                        json += ",expanded:true,children:[" + jsons.TrimEnd(',') + "]},";
                    }
                    else
                        json += "},";
                }

                // If no top-level entry is granted, json stays empty and the action falls through
                // to return null.
                if (json != "")
                    return Content("[" + json.TrimEnd(',') + "]");
            }
            return null;
        }


    }
}
