/*
 * Defines the user request shapes: adding a user, editing one, signing in, and a chat message
 * between two users. Validation comes from DataAnnotations [Required], which by default rejects
 * null, empty and whitespace-only strings.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Backend.Models.UserDTO
{
    public class AddUser
    {
        /// <summary>
        /// Not required, so a new user can arrive without an id; PhoneNumber is likewise optional.
        /// </summary>
        public string Id { get; set; }
        [Required]
        public string LastName { get; set; }
        [Required]
        public string FirstName { get; set; }
        /// <summary>
        /// Email and Password carry their own Korean error text; the other required fields use the
        /// framework's default message.
        /// </summary>
        [Required(ErrorMessage = "이메일주소는 필수항목입니다.")]
        public string Email { get; set; }
        [Required(ErrorMessage = "패스워드는 필수항목입니다.")]
        public string Password { get; set; }
        [Required]
        public string UserGroup { get; set; }
        [Required]
        public string Team { get; set; }
        public string PhoneNumber { get; set; }
    }
    /// <summary>
    /// Edit form of a user, filled from a User and written back to it. The password is not part of
    /// it.
    /// </summary>
    public class EditUser
    {
        public string Id { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string Email { get; set; }
        public string UserGroup { get; set; }
        public string Team { get; set; }
        public string PhoneNumber { get; set; }
        public string Active { get; set; }
    }
    public class AuthenticateRequest
    {
        [Required(ErrorMessage = "Email를 입력하세요.")]
        public string Email { get; set; }

        [Required(ErrorMessage = "패스워드를 입력하세요.")]
        public string Password { get; set; }
        
        /// <summary>
        /// Sid has no validation attribute, so it may be missing; Customer and ProjectName are
        /// declared as nullable strings.
        /// </summary>
        public string Sid { get; set; }

        public string? Customer { get; set; }

        public string? ProjectName { get; set; }
    }
    
    /// <summary>
    /// Holds one message with sender and receiver ids and full names; CreatedDate is a string, not
    /// a DateTime.
    /// </summary>
    public class ChatMessage
    {
        public string Id { get; set; }
        public string FromUserId { get; set; }
        public string FromFullName { get; set; }
        public string ToUserId { get; set; }
        public string ToFullName { get; set; }
        public string Message { get; set; }
        public string CreatedDate { get; set; }
    }
}
