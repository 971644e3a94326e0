using Microsoft.IdentityModel.Tokens;

namespace Backend.Models.Common;

public class JwtSetting
{
    // secret 키
    public string SecurityKey { get; set; }

    // 발급자
    public string ValidIssuer { get; set; }

    // 수신자
    public string ValidAudience { get; set; }

    // 토큰 유효기간(Access Token)
    public int AccessTokenExpiration { get; set; }

    // 토큰 유효기간(Refresh Token)
    public int RefreshTokenExpiration { get; set; }

    // 토큰 유효시간
    public string ExpiryInMinutes { get; set; }
}
