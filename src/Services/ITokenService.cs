/*
 * Contract for JWT handling: GetSigningCredentials and GetClaims produce exactly the argument
 * types GenerateTokenOptions takes, and GetPrincipalFromExpiredToken reads an expired token string
 * back into a ClaimsPrincipal.
 */
using Backend.Models;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

namespace Backend.Services
{
    public interface ITokenService
    {
        SigningCredentials GetSigningCredentials();
        List<Claim> GetClaims(User user);
        JwtSecurityToken GenerateTokenOptions(SigningCredentials signingCredentials, List<Claim> claims);        
        string GenerateRefreshToken();
        ClaimsPrincipal GetPrincipalFromExpiredToken(string token);
    }
}
