/*
 * Drives the MVC handlers for users, roles, menu functions, role links and news through WebContext
 * against the database opened by Db.Open, checking every reply. Handlers answer with a JsonResult
 * whose Data is a ResultMessages carrying a Result flag or a list of model objects, or with
 * ContentResult text that the tests compare or parse. Rows are named with Unique so that rows left
 * by other runs are not matched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using Controllers;
using Model;
using Xunit;

public class WebHandlerTests
{
    /// <summary>
    /// Throws InvalidCastException if the handler returned another result kind or other data, so
    /// the reply's shape is checked as well.
    /// </summary>
    static ResultMessages Result(ActionResult result) { return (ResultMessages)((JsonResult)result).Data; }

    static T Data<T>(ActionResult result) { return (T)((JsonResult)result).Data; }

    [Fact]
    public void Users_log_in_are_added_changed_and_removed()
    {
        Db.Open();
        // A fresh context per test, so the session starts empty.
        var web = new WebContext();
        var users = web.Open<userinfoController>();
        // The space that Unique.Name inserts is removed, since the id is pasted into JSON and used
        // as the login name.
        string id = Unique.Name("u").Replace(" ", "");

        // No password is sent, yet "123456" logs in below, so an added user starts with that
        // password.
        Assert.True(Result(users.Add_userinfo("{\"userid\":\"" + id + "\",\"username\":\"Ana\",\"roleid\":3}")).Result);
        Assert.False(Result(users.Login(id, "wrong")).Result);
        Assert.Null(web.Session["username"]);
        // Spaces around the password are accepted here.
        Assert.True(Result(users.Login(id, " 123456 ")).Result);
        Assert.Equal(id, web.Session["username"]);
        // The numeric roleid from the JSON comes back as the string "3" in the session.
        Assert.Equal("3", web.Session["role"]);
        userinfo stored = (userinfo)Result(users.FindById_userinfo(id)).Data;
        Assert.NotNull(stored.logintime);
        Assert.NotNull(stored.createtime);
        // No password hash is handed to the browser.
        Assert.Null(stored.password);
        Assert.Null(Data<IList<userinfo>>(users.FindAll_userinfo()).Single(u => u.userid == id).password);
        // An unknown id gives a false Result rather than an exception.
        Assert.False(Result(users.FindById_userinfo("no " + id)).Result);
        Assert.Contains(Data<IList<userinfo>>(users.FindAll_userinfo()), u => u.userid == id);
        // The current user is taken from the session's username, giving a one-element list.
        userinfo current = Data<IList<userinfo>>(users.FindCurrentUser_userinfo()).Single();
        Assert.Equal("Ana", current.username);
        Assert.Null(current.password);

        // The old password is checked before the new one is stored.
        Assert.False(Result(users.ChangePwd_userinfo("654321", "abc")).Result);
        // Logging in with "abc" afterwards succeeds, so the new password is trimmed too.
        Assert.True(Result(users.ChangePwd_userinfo("123456", " abc ")).Result);
        Assert.True(Result(users.Login(id, "abc")).Result);

        // Values the browser leaves out stay as they are, and the session keeps the login id.
        Assert.True(Result(users.Update_userinfo("{\"userid\":\"" + id + "\",\"username\":\"Ana Maria\"}")).Result);
        Assert.Equal(id, web.Session["username"]);
        Assert.Equal("Ana Maria", Data<IList<userinfo>>(users.FindCurrentUser_userinfo()).Single().username);
        // Setting the same password again is allowed and still logs in, so the partial update left
        // the password intact.
        Assert.True(Result(users.ChangePwd_userinfo("abc", "abc")).Result);
        Assert.True(Result(users.Login(id, "abc")).Result);

        Assert.True(Result(users.Logout()).Result);
        Assert.Null(web.Session["username"]);
        Assert.True(Result(users.Del_userinfo("[{\"userid\":\"" + id + "\"}]")).Result);
        Assert.False(Result(users.Login(id, "abc")).Result);
    }

    [Fact]
    public void Roles_and_menu_functions_are_added_changed_and_removed()
    {
        Db.Open();
        var web = new WebContext();
        var roles = web.Open<rolesController>();
        var funs = web.Open<userfunController>();
        string name = Unique.Name("role");

        Assert.True(Result(roles.Add_roles("{\"rolename\":\"" + name + "\"}")).Result);
        roles role = Data<IList<roles>>(roles.FindAll_roles()).Single(r => r.rolename == name);
        Assert.True(Result(roles.Update_roles("{\"roleid\":" + role.roleid + ",\"rolename\":\"" + name + "!\"}")).Result);
        Assert.Contains(Data<IList<roles>>(roles.FindAll_roles()), r => r.rolename == name + "!");
        Assert.True(Result(roles.Del_roles("[{\"roleid\":" + role.roleid + "}]")).Result);
        Assert.DoesNotContain(Data<IList<roles>>(roles.FindAll_roles()), r => r.roleid == role.roleid);
        // Deleting a role that is already gone reports false.
        Assert.False(Result(roles.Del_roles("[{\"roleid\":" + role.roleid + "}]")).Result);

        Assert.True(Result(funs.Add_userfun("{\"funname\":\"" + name + "\",\"funno\":\"f\",\"fatherid\":0}")).Result);
        userfun fun = Data<IList<userfun>>(funs.FindAll_userfun()).Single(f => f.funname == name);
        // Only funno is sent; funname survives, since the lookup by name below still finds the
        // row.
        Assert.True(Result(funs.Update_userfun("{\"funid\":" + fun.funid + ",\"funno\":\"g\"}")).Result);
        Assert.Equal("g", Data<IList<userfun>>(funs.FindAll_userfun()).Single(f => f.funname == name).funno);
        Assert.True(Result(funs.Del_userfun("[{\"funid\":" + fun.funid + "}]")).Result);
        Assert.DoesNotContain(Data<IList<userfun>>(funs.FindAll_userfun()), f => f.funname == name);
    }

    [Fact]
    public void The_menu_of_the_logged_in_role_is_a_tree_of_its_functions()
    {
        Db.Open();
        var web = new WebContext();
        var funs = web.Open<userfunController>();
        var rolefuns = web.Open<rolefunController>();
        string name = Unique.Name("m").Replace(" ", "");
        // A random role number of 1000 or more, so its links rarely collide with other runs.
        int role = new Random().Next(1000, int.MaxValue);
        foreach (string f in new[] { "A", "B" })
            funs.Add_userfun("{\"funname\":\"" + f + name + "\",\"funno\":\"" + f + "\",\"fatherid\":0}");
        var all = Data<IList<userfun>>(funs.FindAll_userfun());
        int a = all.Single(f => f.funname == "A" + name).funid.Value, b = all.Single(f => f.funname == "B" + name).funid.Value;
        foreach (string f in new[] { "a1", "a2", "b1" })
            funs.Add_userfun("{\"funname\":\"" + f + "\",\"funno\":\"" + f + name + "\",\"fatherid\":" + (f[0] == 'a' ? a : b) + "}");
        all = Data<IList<userfun>>(funs.FindAll_userfun());
        // Maps a short name to its funid through funno, e.g. id("a1") finds funno "a1" followed by
        // the suffix.
        Func<string, int> id = no => all.Single(f => f.funno == no + name).funid.Value;

        var given = new[] { a, id("a1"), id("a2"), b, id("b1") };
        Assert.True(Result(rolefuns.Add_rolefun("[" + string.Join(",", given.Select(f => "{\"roleid\":" + role + ",\"funid\":" + f + "}")) + "]")).Result);
        IList<rolefun> links = Data<IList<rolefun>>(rolefuns.FindRoleFun_rolefun(role.ToString()));
        // Links come back ordered by funid.
        Assert.Equal(given.OrderBy(f => f), links.Select(l => l.funid.Value));
        Assert.Equal(5, Data<IList<rolefun>>(rolefuns.FindAll_rolefun()).Count(l => l.roleid == role));
        // b1 is taken from the role, and b has no children left.
        rolefun b1 = links.Single(l => l.funid == id("b1"));
        // b1 is moved to another role rather than deleted.
        Assert.True(Result(rolefuns.Update_rolefun("[{\"id\":" + b1.id + ",\"roleid\":" + (role - 1) + "}]")).Result);

        // With no role in the session, the menu is null.
        Assert.Null(rolefuns.getMenu());
        web.Session["role"] = role.ToString();
        // Top-level items use funname as text and "icon-" plus funno as icon; children use funno
        // as id and funname as text. Only a parent with children gets expanded and children. The
        // text uses unquoted keys and single quotes, so it is not strict JSON.
        Assert.Equal("[{text:'A" + name + "',iconCls:'icon-A',expanded:true,children:[{id:'a1" + name + "',text:'a1',iconCls:'icon-a1" + name + "',leaf:true},"
            + "{id:'a2" + name + "',text:'a2',iconCls:'icon-a2" + name + "',leaf:true}]},{text:'B" + name + "',iconCls:'icon-B'}]",
            ((ContentResult)rolefuns.getMenu()).Content);

        // The b1 link is in links too, so it is deleted under its new role as well.
        Assert.True(Result(rolefuns.Del_rolefun("[" + string.Join(",", links.Select(l => "{\"id\":" + l.id + "}")) + "]")).Result);
        Assert.Empty(Data<IList<rolefun>>(rolefuns.FindRoleFun_rolefun(role.ToString())));
    }

    [Fact]
    public void News_are_paged_searched_added_changed_removed_and_take_uploads()
    {
        Db.Open();
        var web = new WebContext();
        // This session user becomes each item's newsowner.
        web.Session["username"] = "editor";
        var news = web.Open<newsinfoController>();
        string token = Unique.Token();
        for (int i = 1; i <= 3; i++)
            Assert.True(Result(news.Add_newsinfo("{\"newstitle\":\"T" + i + " " + token + "\",\"newscontent\":\"|[|b|]|" + i + "%_|[|/b|]|\",\"classify\":\"c" + token + "\"}")).Result);

        List<newsInfo> listed = Data<IList<newsInfo>>(news.FindNewsinfoByClassify("c" + token)).ToList();
        // Newest first: T3, T2, T1.
        Assert.Equal(new[] { "T3", "T2", "T1" }, listed.Select(n => n.newstitle.Substring(0, 2)));
        Assert.Equal("<b>3%_</b>", listed[0].newscontent);
        Assert.Equal("editor", listed[0].newsowner);

        // Page "1" of size "1" returns the second row, T2, so pages count from zero; the unknown
        // field "nothing" is skipped, the uppercase key still matches, and totalCount counts all 3
        // matches.
        string page = ((ContentResult)news.FindAllByPage_newsinfo("1", "1", "[\"newstitle\",\"nothing\"]", token.ToUpper())).Content;
        Newtonsoft.Json.Linq.JObject parsed = Newtonsoft.Json.Linq.JObject.Parse(page);
        Assert.Equal(3, (int)parsed["totalCount"]);
        Assert.Equal(listed[1].newsid.ToString(), (string)parsed["data"].Single()["newsid"]);
        Assert.Equal("T2 " + token, (string)parsed["data"][0]["newstitle"]);
        Assert.Equal("<b>2%_</b>", (string)parsed["data"][0]["newscontent"]);
        // Only item 1 contains "1%_", so % and _ match literally.
        Assert.StartsWith("{\"totalCount\":1,\"data\":[", ((ContentResult)news.FindAllByPage_newsinfo("0", "10", "newscontent", "1%_")).Content);
        // A field name that is not a plain column yields no rows and a total of 0.
        Assert.Equal("{\"totalCount\":0,\"data\":[]}", ((ContentResult)news.FindAllByPage_newsinfo("0", "10", "newsowner;drop", token)).Content);

        Assert.True(Result(news.Update_newsinfo("{\"newsid\":" + listed[0].newsid + ",\"newscontent\":\"|[|i|]|x\"}")).Result);
        Assert.Equal("<i>x", Data<IList<newsInfo>>(news.FindNewsinfoByClassify("c" + token))[0].newscontent);
        Assert.True(Result(news.Del_newsinfo("[" + string.Join(",", listed.Select(n => "{\"newsid\":" + n.newsid + "}")) + "]")).Result);
        Assert.Empty(Data<IList<newsInfo>>(news.FindNewsinfoByClassify("c" + token)));

        // The upload folder is created first, because SaveAs does not create directories.
        Directory.CreateDirectory(Path.Combine(web.Root, "UploadFile"));
        web.Post("report.final.pdf", new byte[] { 1, 2, 3 });
        // The handler returns null and writes its reply to Response instead.
        Assert.Null(news.AddFiles_newsinfo(new FormCollection()));
        string saved = Directory.GetFiles(Path.Combine(web.Root, "UploadFile")).Single();
        Assert.Equal("{success:'true',fn:'" + Path.GetFileName(saved) + "'}", web.ResponseText);
        // The stored file is renamed but keeps the last extension of "report.final.pdf".
        Assert.EndsWith(".pdf", saved);
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(saved));
    }
}
