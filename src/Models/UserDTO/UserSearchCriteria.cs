namespace Backend.Models.UserDTO
{
    /// <summary>
    /// Filters for the user list, sorted by USER_ID unless OrderBy is set.
    /// </summary>
    public class UserSearchCriteria
    {
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string Email { get; set; }
        public string OrderBy { get; set; } = "USER_ID";
    }
}
