namespace Backend.Models
{
    /// <summary>
    /// A user account row of APIRUN_USER. FullName is last name followed by first name, and the
    /// refresh token expiry is kept as "yyyy-MM-dd HH:mm:ss" text.
    /// </summary>
    public class User
    {
        public string Id { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string UserGroup { get; set; }
        public string Team { get; set; }
        public string PhoneNumber { get; set; }
        public string Active { get; set; }
        public string RefreshToken { get; set; }
        public string RefreshTokenExpiryTime { get; set; }
    }
}
