/*
 * Gives each web-handler model its reads and writes over Store, one manager class per model. Every
 * read passes only a condition, because Store writes the SELECT and WHERE itself. Every write
 * reports success only when Store says exactly one row was affected. The news manager alone builds
 * its condition from caller input, keeping only names that are newsInfo properties and passing the
 * search text as a parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Model;

namespace BLL
{
    public class userinfoMgr
    {
        public userinfo FindById_userinfo(string userid) { return Store.Query<userinfo>("userid = @p0", userid).FirstOrDefault(); }
        /// <summary>
        /// Store always writes WHERE, so TRUE stands for every row and the ORDER BY follows it.
        /// </summary>
        public IList<userinfo> FindAll_userinfo() { return Store.Query<userinfo>("TRUE ORDER BY userid"); }
        public bool Add_userinfo(userinfo user) { return Store.Insert(user) == 1; }
        /// <summary>
        /// True only for a count of exactly 1: no match, or more than one row with the same userid,
        /// gives false.
        /// </summary>
        public bool Update_userinfo(userinfo user) { return Store.Update(user, "userid") == 1; }
        public bool Del_userinfo(userinfo user) { return Store.Delete(user, "userid") == 1; }
    }

    public class rolesMgr
    {
        public IList<roles> FindAll_roles() { return Store.Query<roles>("TRUE ORDER BY roleid"); }
        public bool Add_roles(roles role) { return Store.Insert(role) == 1; }
        public bool Update_roles(roles role) { return Store.Update(role, "roleid") == 1; }
        public bool Del_roles(roles role) { return Store.Delete(role, "roleid") == 1; }
    }

    public class userfunMgr
    {
        public IList<userfun> FindAll_userfun() { return Store.Query<userfun>("TRUE ORDER BY funid"); }
        public bool Add_userfun(userfun fun) { return Store.Insert(fun) == 1; }
        public bool Update_userfun(userfun fun) { return Store.Update(fun, "funid") == 1; }
        public bool Del_userfun(userfun fun) { return Store.Delete(fun, "funid") == 1; }
    }

    public class rolefunMgr
    {
        public IList<rolefun> FindAll_rolefun() { return Store.Query<rolefun>("TRUE ORDER BY id"); }

        /// <summary>The functions given to a role.</summary>
        public IList<rolefun> GetRoleMenu(int roleid) { return Store.Query<rolefun>("roleid = @p0 ORDER BY funid", roleid); }

        public bool Add_rolefun(rolefun fun) { return Store.Insert(fun) == 1; }
        public bool Update_rolefun(rolefun fun) { return Store.Update(fun, "id") == 1; }
        public bool Del_rolefun(rolefun fun) { return Store.Delete(fun, "id") == 1; }
    }

    public class newsinfoMgr
    {
        /// <summary>
        /// The names of newsInfo's properties, and so the only column names that Search can put
        /// into the SQL text.
        /// </summary>
        static readonly string[] Columns = typeof(newsInfo).GetProperties().Select(p => p.Name).ToArray();

        /// <summary>
        /// The condition for a grid search: the query text, taken literally, in any of the named
        /// columns (a list such as ["newstitle","newscontent"]); names that are no column are left out.
        /// </summary>
        static string Search(string fields, string query)
        {
            // Takes each run of word characters and keeps those that are property names,
            // case-sensitively and once each: ["newstitle","NewsTitle","x","newstitle"] leaves
            // just newstitle.
            var names = Regex.Matches(fields ?? "", @"\w+").Cast<Match>().Select(m => m.Value).Intersect(Columns).ToList();
            // An empty query or no usable name matches every row; @p0 is still passed and goes
            // unused.
            if (string.IsNullOrEmpty(query) || names.Count == 0)
                return "TRUE";
            // strpos finds the text literally, so % and _ are plain characters, and lower() on
            // both sides ignores case. newstitle and newscontent give (strpos(lower(newstitle),
            // lower(@p0)) > 0 OR strpos(lower(newscontent), lower(@p0)) > 0).
            return "(" + string.Join(" OR ", names.Select(n => "strpos(lower(" + n + "), lower(@p0)) > 0")) + ")";
        }

        /// <summary>One page of the news that match the search, newest first.</summary>
        public IList<newsInfo> FindAllByPage_newsinfo(string start, string limit, string fields, string query)
        {
            // @p0 is the query, @p1 the offset and @p2 the limit: start "20" with limit "10" gives
            // rows 21 to 30. An empty limit sends NULL, which PostgreSQL takes as no limit. A
            // non-numeric start or limit makes int.Parse throw.
            return Store.Query<newsInfo>(Search(fields, query) + " ORDER BY newsid DESC OFFSET @p1 LIMIT @p2", query ?? "",
                string.IsNullOrEmpty(start) ? 0 : int.Parse(start), string.IsNullOrEmpty(limit) ? (object)DBNull.Value : int.Parse(limit));
        }

        public int GetRecordCount_newsinfo(string fields, string query)
        {
            // Same condition and parameter as the paged read, so the count is the total the pages
            // are cut from.
            return Store.Count<newsInfo>(Search(fields, query), query ?? "");
        }

        public IList<newsInfo> FindNewsinfoByClassify(string classify) { return Store.Query<newsInfo>("classify = @p0 ORDER BY newsid DESC", classify); }
        public bool Add_newsinfo(newsInfo news) { return Store.Insert(news) == 1; }
        /// <summary>
        /// Only the non-null properties are written, so a newsInfo holding just newsid and
        /// newstitle changes the title alone.
        /// </summary>
        public bool Update_newsinfo(newsInfo news) { return Store.Update(news, "newsid") == 1; }
        public bool Del_newsinfo(newsInfo news) { return Store.Delete(news, "newsid") == 1; }
    }
}
