/*
 * Holds a user's id, name, superuser flag, Md5 password field and password expiration, all as
 * strings.
 */
namespace Backend.Helpers
{
    public class PgSqlUserInfo
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string IsSuperUser { get; set; }
        public string Password_Md5 { get; set; }
        public string Password_Expiration { get; set; }
    }
}
