using Controllers.DataControllers;

namespace CJ_DBOperater
{
    public static class ZENRERIX
    {
        /// <summary>The stored form of a password: its MD5 hash.</summary>
        public static string PwdSecurity(string password)
        {
            return HASH_MD5.GetMd5Hash(password);
        }
    }
}
