/*
 * Builds MIME messages with MimeKit and sends them over SMTP with MailKit, along two paths.
 * SendEmailAsync sends only during a request that carries a "projectName" item, using the
 * per-project notification settings and only when SmtpEnabled parses to a non-zero integer.
 * SendAdminEmailAsync ignores the request and uses the sender credentials from AppSettings against
 * a fixed host, gated by EmailEnabled being "Y". Both log any error raised while sending and
 * rethrow it.
 */
using Backend.Helpers;
using Backend.Helpers.Exceptions;
using Backend.Models.SystemDTO;
using MailKit.Net.Smtp;
using MimeKit;
using MimeKit.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MimeKit.Utils;

namespace Backend.Services
{
    public class EmailService : IEmailService
    {
        /// <summary>
        /// Supplies the sender address for both paths, plus the password and the EmailEnabled
        /// switch used by the admin path.
        /// </summary>
        private readonly AppSettings _appSettings;
        private readonly ISystemService _systemService;
        /// <summary>
        /// Used only to check the current request for a "projectName" item.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ILogger<EmailService> _logger;       

        public EmailService(
                IOptions<AppSettings> appSettings,
                ISystemService systemService,
                IHttpContextAccessor httpContextAccessor,
                ILogger<EmailService> logger
            )
        {
            _appSettings = appSettings.Value;
            _systemService = systemService;
            _httpContextAccessor = httpContextAccessor;
            _logger = logger;           
        }

        /// <summary>
        /// The message is built before the try block, so an unparsable From or To address throws
        /// without being logged; To takes a single address. Without an attachment the body is HTML
        /// only; with one, BodyBuilder loads the file at that path and adds it next to the HTML
        /// body.
        /// </summary>
        public async Task SendEmailAsync(string to, string subject, string html, string? attachment = null, CancellationToken ct = default)
        {
            var email = new MimeMessage();
            email.From.Add(MailboxAddress.Parse(_appSettings.EmailFrom));
            email.To.Add(MailboxAddress.Parse(to));
            email.Subject = subject;
            email.Body = new TextPart(TextFormat.Html) { Text = html };
            
            if (string.IsNullOrEmpty(attachment))
            {
                email.Body = new TextPart(TextFormat.Html) { Text = html };
            }else
            {
                var builder = new BodyBuilder();
                builder.HtmlBody = html;
                await builder.Attachments.AddAsync(attachment);
                email.Body = builder.ToMessageBody();
            }

            try
            {                
                // A missing "projectName" item raises NotFoundException, which the catch below
                // logs and rethrows.
                if (_httpContextAccessor.HttpContext.Items.ContainsKey("projectName"))
                {
                    NotificationSetting model = await _systemService.GetNotificationSettingAsync();

                    if (model == null)
                    {
                        throw new NotFoundException("SMTP 설정 정보가 없습니다.");
                    }

                    // When SmtpEnabled is "0" the method returns without sending and without an
                    // error.
                    if (Convert.ToBoolean(Int32.Parse(model.SmtpEnabled)))
                    {
                        using var smtp = new SmtpClient();

                        // SmtpPort must be an integer string; the connection is upgraded with
                        // STARTTLS, and the token can cancel each step.
                        await smtp.ConnectAsync(model.SmtpServer, Int32.Parse(model.SmtpPort), MailKit.Security.SecureSocketOptions.StartTls, ct);
                        await smtp.AuthenticateAsync(model.SmtpUserName, model.SmtpPassword, ct);
                        await smtp.SendAsync(email, ct);
                        // Passing true sends QUIT before closing; the using declaration then
                        // disposes the client.
                        await smtp.DisconnectAsync(true, ct);
                    }
                }
                else
                    throw new NotFoundException("로그인 정보가 없습니다.");
            }
            catch (Exception ex)
            {
                // Because ?? binds looser than +, an inner exception's message is logged on its
                // own when there is one; otherwise the outer message is logged with the stack
                // trace.
                _logger.LogError("SendEmailAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));                
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Builds the message the same way as SendEmailAsync but needs no request context or
        /// project settings.
        /// </summary>
        public async Task SendAdminEmailAsync(string to, string subject, string html, string? attachment = null, CancellationToken ct = default)
        {
            var email = new MimeMessage();
            email.From.Add(MailboxAddress.Parse(_appSettings.EmailFrom));
            email.To.Add(MailboxAddress.Parse(to));
            email.Subject = subject;            

            if (string.IsNullOrEmpty(attachment))
            {
                email.Body = new TextPart(TextFormat.Html) { Text = html };
            }
            else
            {
                var builder = new BodyBuilder();
                builder.HtmlBody = html;
                await builder.Attachments.AddAsync(attachment);
                email.Body = builder.ToMessageBody();
            }

            try
            {                              
                // Only the exact value "Y" enables sending; any other value returns without
                // sending.
                if (_appSettings.EmailEnabled == "Y")
                {
                    using var smtp = new SmtpClient();
                    // MailKit timeouts are in milliseconds, so each network operation may take at
                    // most one second.
                    smtp.Timeout = 1000;

                    await smtp.ConnectAsync("smtp.gmail.com", 587, MailKit.Security.SecureSocketOptions.StartTls, ct);
                    await smtp.AuthenticateAsync(_appSettings.EmailFrom, _appSettings.EmailPassword, ct);
                    await smtp.SendAsync(email, ct);
                    await smtp.DisconnectAsync(true, ct);                    
                }                
            }
            catch (Exception ex)
            {
                _logger.LogError("SendAdminEmailAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }
    }
}
