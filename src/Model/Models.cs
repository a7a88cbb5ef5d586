namespace Model
{
    // The web handlers' models: each class is a table of src/BLL/schema.sql, each property a column.
    // A property left null is not written (see BLL.Store).

    public class userinfo
    {
        public string userid { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public int? roleid { get; set; }
        public string logintime { get; set; }
        public string createtime { get; set; }
    }

    public class roles
    {
        public int? roleid { get; set; }
        public string rolename { get; set; }
    }

    public class userfun
    {
        public int? funid { get; set; }
        public string funname { get; set; }
        public string funno { get; set; }
        public int? fatherid { get; set; }
    }

    public class rolefun
    {
        public int? id { get; set; }
        public int? roleid { get; set; }
        public int? funid { get; set; }
    }

    public class newsInfo
    {
        public int? newsid { get; set; }
        public string newstitle { get; set; }
        public string newscontent { get; set; }
        public string classify { get; set; }
        public string newsowner { get; set; }
        public string newstime { get; set; }
    }
}
