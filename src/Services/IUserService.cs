/*
 * Declares the contract for user accounts and related data: authentication, listing, lookup and
 * edits, password checks, token issue, chat messages and favorites. Only the three token members
 * return plain values and work with System.Security.Claims types. Every other member returns a
 * Task.
 */
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.UserDTO;
using System.Security.Claims;

namespace Backend.Services
{
    public interface IUserService
    {
        Task<User> AuthenticateAsync(AuthenticateRequest model);
        /// <summary>
        /// Takes a UserSearchCriteria, as CountAsync does, so a page of users and its total follow
        /// the same filter.
        /// </summary>
        Task<List<User>> GetAllAsync(PaginationFilter validFilter, UserSearchCriteria searchCriteria);        
        /// <summary>
        /// Unlike GetByEmailAsync, this result type is nullable, so callers must handle null.
        /// </summary>
        Task<User?> GetByIdAsync(string id);
        Task<User> GetByEmailAsync(string email);
        Task<int> AddAsync(User user);
        Task<bool> SaveAsync(string id, User user);
        Task<bool> DeleteAsync(string id);
        Task<string> GetEmailAsync(string lastName, string firstName);
        Task<bool> CheckEmailAsync(string eMail);
        Task<bool> CheckPasswordAsync(string eMail, string oldPassword);
        Task<bool> UpdatePasswordByEmailAsync(string eMail, string newPassword);
        Task<bool> LogOff(AuthenticateRequest model);
        public string GenerateToken(IEnumerable<Claim> claims);
        public string GenerateRefreshToken();
        public ClaimsPrincipal GetPrincipalFromExpiredToken(string token);
        Task<int> CountAsync(UserSearchCriteria searchCriteria);
        Task<List<ChatMessage>> GetConverationAsync(string currentUserId, string contactId);
        Task<bool> SaveMessageAsync(ChatMessage message);
        Task<List<User>> GetUsersAsync(string team);
        Task<bool> SaveTokenAsync(string id, User user);
        Task<string> GetIdByFullNameAsync(string lastName, string firstName);        
        Task<bool> DeleteMessageAsync(string id);
        Task<bool> DeleteMessageAllAsync(string currrentUserId, string contactId);
        /// <summary>
        /// Favorites are selected by a reference and a tester, the same pair that
        /// GetFavoriteCountAsync takes.
        /// </summary>
        Task<List<Favorite>> GetFavoriteAsync(string reference, string tester);
        Task<int> AddFavoriteAsync(Favorite model);
        Task<bool> DeleteFavoriteAsync(string id);
        Task<bool> SaveFavoriteAsync(Favorite model);
        Task<int> GetFavoriteCountAsync(string reference, string tester);
    }
}
