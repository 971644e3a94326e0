using Backend.Helpers.Exceptions;
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.UserDTO;
using Backend.Repositories;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

namespace Backend.Services;

/// <summary>
/// Thin layer over the user repository. Token members hand on to the token service.
/// </summary>
public class UserService : IUserService
{
    private readonly IUserRepository _userRepository;
    private readonly ITokenService _tokenService;

    public UserService(IUserRepository userRepository, ITokenService tokenService)
    {
        _userRepository = userRepository;
        _tokenService = tokenService;
    }

    /// <summary>
    /// The repository returns null for an unknown email or a wrong password.
    /// </summary>
    public async Task<User> AuthenticateAsync(AuthenticateRequest model)
    {
        var user = await _userRepository.AuthenticateAsync(model);
        if (user == null)
        {
            throw new BadRequestException("Email 또는 패스워드가 올바르지 않습니다.");
        }

        return user;
    }

    public async Task<List<User>> GetAllAsync(PaginationFilter validFilter, UserSearchCriteria searchCriteria)
    {
        return await _userRepository.GetAllAsync(validFilter, searchCriteria);
    }

    public async Task<User?> GetByIdAsync(string id)
    {
        return await _userRepository.GetByIdAsync(id);
    }

    public async Task<User> GetByEmailAsync(string email)
    {
        return await _userRepository.GetByEmailAsync(email);
    }

    public async Task<int> AddAsync(User user)
    {
        return await _userRepository.AddAsync(user);
    }

    public async Task<bool> SaveAsync(string id, User user)
    {
        return await _userRepository.SaveAsync(id, user);
    }

    public async Task<bool> DeleteAsync(string id)
    {
        return await _userRepository.DeleteAsync(id);
    }

    public async Task<string> GetEmailAsync(string lastName, string firstName)
    {
        return await _userRepository.GetEmailAsync(lastName, firstName);
    }

    public async Task<bool> CheckEmailAsync(string eMail)
    {
        return await _userRepository.CheckEmailAsync(eMail);
    }

    public async Task<bool> CheckPasswordAsync(string eMail, string oldPassword)
    {
        return await _userRepository.CheckPasswordAsync(eMail, oldPassword);
    }

    public async Task<bool> UpdatePasswordByEmailAsync(string eMail, string newPassword)
    {
        return await _userRepository.UpdatePasswordByEmailAsync(eMail, newPassword);
    }

    public async Task<bool> LogOff(AuthenticateRequest model)
    {
        return await _userRepository.LogOff(model);
    }

    public string GenerateToken(IEnumerable<Claim> claims)
    {
        var tokenOptions = _tokenService.GenerateTokenOptions(_tokenService.GetSigningCredentials(), claims.ToList());
        return new JwtSecurityTokenHandler().WriteToken(tokenOptions);
    }

    public string GenerateRefreshToken()
    {
        return _tokenService.GenerateRefreshToken();
    }

    public ClaimsPrincipal GetPrincipalFromExpiredToken(string token)
    {
        return _tokenService.GetPrincipalFromExpiredToken(token);
    }

    public async Task<int> CountAsync(UserSearchCriteria searchCriteria)
    {
        return await _userRepository.CountAsync(searchCriteria);
    }

    public async Task<List<ChatMessage>> GetConverationAsync(string currentUserId, string contactId)
    {
        return await _userRepository.GetConverationAsync(currentUserId, contactId);
    }

    public async Task<bool> SaveMessageAsync(ChatMessage message)
    {
        return await _userRepository.SaveMessageAsync(message);
    }

    public async Task<List<User>> GetUsersAsync(string team)
    {
        return await _userRepository.GetUsersAsync(team);
    }

    public async Task<bool> SaveTokenAsync(string id, User user)
    {
        return await _userRepository.SaveTokenAsync(id, user);
    }

    public async Task<string> GetIdByFullNameAsync(string lastName, string firstName)
    {
        return await _userRepository.GetIdByFullNameAsync(lastName, firstName);
    }

    public async Task<bool> DeleteMessageAsync(string id)
    {
        return await _userRepository.DeleteMessageAsync(id);
    }

    public async Task<bool> DeleteMessageAllAsync(string currrentUserId, string contactId)
    {
        return await _userRepository.DeleteMessageAllAsync(currrentUserId, contactId);
    }

    public async Task<List<Favorite>> GetFavoriteAsync(string reference, string tester)
    {
        return await _userRepository.GetFavoriteAsync(reference, tester);
    }

    public async Task<int> AddFavoriteAsync(Favorite model)
    {
        return await _userRepository.AddFavoriteAsync(model);
    }

    public async Task<bool> DeleteFavoriteAsync(string id)
    {
        return await _userRepository.DeleteFavoriteAsync(id);
    }

    public async Task<bool> SaveFavoriteAsync(Favorite model)
    {
        return await _userRepository.SaveFavoriteAsync(model);
    }

    public async Task<int> GetFavoriteCountAsync(string reference, string tester)
    {
        return await _userRepository.GetFavoriteCountAsync(reference, tester);
    }
}
