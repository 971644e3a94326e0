/*
 * Declares the asynchronous data-access contract for users, chat messages and favorites. Users are
 * found by id, email, or last and first name, and paged listing pairs GetAllAsync with CountAsync
 * under the same UserSearchCriteria. Favorites are listed and counted by the same reference and
 * tester pair.
 */
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.UserDTO;
using System.Data;
using System.Threading.Tasks;

namespace Backend.Repositories
{
    public interface IUserRepository
    {
        // 사용자 관리
        Task<List<User>> GetAllAsync(PaginationFilter validFilter, UserSearchCriteria searchCriteria);
        Task<User> GetByIdAsync(string id);
        Task<User> GetByEmailAsync(string email);
        /// <summary>
        /// Returns the matching User, whereas CheckPasswordAsync only answers with a bool for an
        /// email and old password.
        /// </summary>
        Task<User> AuthenticateAsync(AuthenticateRequest model);
        Task<int> AddAsync(User user);
        Task<bool> SaveAsync(string id, User user);
        Task<bool> DeleteAsync(string id);
        Task<string> GetEmailAsync(string lastName, string firstName);
        Task<bool> CheckEmailAsync(string eMail);
        Task<bool> CheckPasswordAsync(string eMail, string oldPassword);
        Task<bool> UpdatePasswordByEmailAsync(string eMail, string newPassword);
        Task<bool> LogOff(AuthenticateRequest model);
        Task<bool> ImportDBToUserList(DataTable dt);     //엑셀파일 Import
        Task<int> CountAsync(UserSearchCriteria searchCriteria);

        // Real-Time chat messages
        Task<List<ChatMessage>> GetConverationAsync(string currentUserId, string contactId);
        Task<bool> SaveMessageAsync(ChatMessage message);

        Task<List<User>> GetUsersAsync(string team);
        Task<bool> SaveTokenAsync(string id, User user);

        Task<string> GetIdByFullNameAsync(string lastName, string firstName);
        Task<bool> DeleteMessageAsync(string id);
        Task<bool> DeleteMessageAllAsync(string currentUserId, string contactId);


        Task<List<Favorite>> GetFavoriteAsync(string reference, string tester);
        Task<int> AddFavoriteAsync(Favorite model);
        Task<bool> DeleteFavoriteAsync(string id);
        Task<bool> SaveFavoriteAsync(Favorite model);
        Task<int> GetFavoriteCountAsync(string reference, string tester);
    }
}
