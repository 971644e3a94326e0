/*
 * Declares sending of HTML mail in two variants, ordinary and admin, which take the same
 * parameters, including an optional attachment and a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
namespace Backend.Services
{
    public interface IEmailService
    {
        Task SendEmailAsync(string to, string subject, string html, string attachment = null,  CancellationToken ct = default);
        Task SendAdminEmailAsync(string to, string subject, string html, string attachment = null, CancellationToken ct = default);
    }
}
