/*
 * Issues and checks signed licenses with Standard.Licensing. IssueAsync makes a new key pair for
 * each license, signs the license with the private key and puts the license text and public key on
 * the model. It optionally stores them through the system repository and emails them with a text
 * attachment. ValidateAsync, for the project named in the current request's items, loads the
 * stored license and public key from the database, copies the license terms onto a
 * TestManagerLicense and throws a BizException on the first validation failure. The private key is
 * never kept, so only the public key issued with a license can verify it.
 */
using Backend.Helpers.Exceptions;
using Backend.Models;
using System.Data;
using Backend.Repositories;
using Backend.Services;
using Standard.Licensing;
using Standard.Licensing.Security.Cryptography;
using Standard.Licensing.Validation;
namespace Backend.Helpers.License
{
    public class LicenseManager : ILicenseManager
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ILogger<LicenseManager> _logger;
        private readonly IMySqldbConnect _dbContext;
        private readonly ISystemRepository _systemRepository;
        private readonly IEmailService _emailService;

        public LicenseManager(IHttpContextAccessor httpContextAccessor, ILogger<LicenseManager> logger, IMySqldbConnect dbContext, ISystemRepository systemRepository, IEmailService emailService)
        {
            _httpContextAccessor = httpContextAccessor;
            _logger = logger;
            _dbContext = dbContext;
            _systemRepository = systemRepository;
            _emailService = emailService;
        }

        public async Task<CreateLicense> IssueAsync(CreateLicense model, string issueType)
        {
            // The same passphrase encrypts the private key and is passed again to unlock it for
            // signing, so the two uses must match.
            string passPhrase = "TestManager";

            try
            {
                // Because the pair is new on each call, a stored license and its PUBLIC_KEY must
                // be kept together; pairing one with another license's key fails the signature
                // check in ValidateAsync.
                var keyGenerator = KeyGenerator.Create();
                var keyPair = keyGenerator.GenerateKeyPair();
                var privateKey = keyPair.ToEncryptedPrivateKeyString(passPhrase);
                var publicKey = keyPair.ToPublicKeyString();

                // Expiry is counted from local now: a RemainingDay of 30 issued at noon expires at
                // noon 30 days later. ConcurrentUser becomes the license quantity, and the product
                // type and transaction limit are stored as the two named features that
                // ValidateAsync reads back.
                var license = Standard.Licensing.License.New()
                    .WithUniqueIdentifier(Guid.NewGuid())
                    .As(model.licenseType)
                    .ExpiresAt(DateTime.Now.AddDays(model.RemainingDay))
                    .WithMaximumUtilization(model.ConcurrentUser)
                    .WithProductFeatures(new Dictionary<string, string> { { "Product Type", model.ProductType }, { "Maximum Transactions", model.Transaction.ToString() } })
                    .LicensedTo(model.Customer, model.Email)
                    .CreateAndSignWithPrivateKey(privateKey, passPhrase);

                // "0" stores the license on the project through RegisterLicenseAsync; any other
                // value only fills the model for the email. Both branches set the same two fields.
                if (issueType == "0")
                {
                   model.LicenseInfo = license.ToString();
                   model.PublicKey = publicKey;

                   await _systemRepository.RegisterLicenseAsync(model);
                }
                else
                {
                    model.LicenseInfo = license.ToString();
                    model.PublicKey = publicKey;
                }

                // Mail is sent after storing, so a mail failure leaves the license registered but
                // still makes the whole call throw.
                await SendEmailAsync(model, issueType);
            }
            catch (Exception ex)
            {
                _logger.LogError("Issue Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
            return model;
        }

        public async Task<TestManagerLicense> ValidateAsync()
        {
            TestManagerLicense model = new TestManagerLicense();
            // Read outside the try, so a missing "projectName" item throws a
            // NullReferenceException that the catch never logs.
            string projectName = _httpContextAccessor.HttpContext.Items["projectName"].ToString();

            try
            {
                // The name goes inside a string literal after backslashes and single quotes are
                // doubled, e.g. ab'c becomes 'ab''c'.
                string statement = "SELECT PUBLIC_KEY, LICENSE_INFO FROM SYSMON.APIRUN_PROJECT WHERE PROJECT_NAME = '" + projectName.Replace("\\", "\\\\").Replace("'", "''") + "'";
                _logger.LogInformation("ValidateAsync statement1 : " + statement);

                // Only the first row is read; any further rows with the same name are ignored.
                using (DataTable dt = await _dbContext.Dt(statement))
                {
                    if (dt.Rows.Count > 0 && !string.IsNullOrEmpty(dt.Rows[0]["LICENSE_INFO"].ToString()))
                    {
                        // The stored text passes through Util.DecodeMessageFromBase64 before
                        // License.Load parses it, so the column must hold the form that helper
                        // expects.
                        var license = Standard.Licensing.License.Load(Util.DecodeMessageFromBase64(dt.Rows[0]["LICENSE_INFO"].ToString()));

                        // The terms are copied before validation, but the model is returned only
                        // if no failure is found.
                        model.LicenseType = license.Type;
                        model.ConcurrentUser = license.Quantity.ToString();
                        model.ExpirationDate = license.Expiration;
                        model.Transaction = license.ProductFeatures.Get("Maximum Transactions");
                        model.ProductType = license.ProductFeatures.Get("Product Type");

                        // The expiry date is checked only for Trial licenses, so other types never
                        // fail on date; the signature is always checked against the stored
                        // PUBLIC_KEY.
                        IEnumerable<IValidationFailure> validationFailures = license.Validate()
                        .ExpirationDate().When(lic => lic.Type == LicenseType.Trial).And()
                        .Signature(dt.Rows[0]["PUBLIC_KEY"].ToString())
                        .AssertValidLicense();

                        // The first failure throws, so at most one is reported. Expiry is
                        // recognised by the library's exact message text and gets a renewal
                        // message; any other failure is reported as its type name, message and
                        // resolution hint.
                        foreach (var failure in validationFailures)
                        {
                            if (failure.Message == "Licensing for this product has expired!")
                            {
                                throw new BizException("라이센스가 만료되었습니다. 라이센스를 갱신하시기 바랍니다.");
                            }
                            else
                            {
                                throw new BizException(failure.GetType().Name + ": " + failure.Message + " - " + failure.HowToResolve);
                            }
                        }
                    }
                    else
                    {
                        // A missing row and an empty LICENSE_INFO both end here.
                        throw new BizException("등록된 라이센스 정보가 없습니다. 관리자에게 문의하시기 바랍니다.");
                    }

                    return model;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Validate Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }

        private async Task SendEmailAsync(CreateLicense model, string issueType)
        {
            try
            {
                string licenseFile = @"C:\Temp\LicenseInfo.txt";
                string subject = "TestManager 라이센스 정보 발송";
                string to = model.Email;

                // The same fixed path is rewritten on every call; File.Delete doesn't throw when
                // the file is absent, so a first run works too.
                File.Delete(licenseFile);

                StreamWriter sw = new StreamWriter(licenseFile);
                await sw.WriteLineAsync("고객사명 : " + model.Customer + "        담당자 이메일 주소 : " + model.Email);
                await sw.WriteLineAsync(string.Empty);
                await sw.WriteLineAsync($"라이센스 유형 {model.licenseType}  남은기간 {model.RemainingDay}");
                await sw.WriteLineAsync(string.Empty);
                await sw.WriteLineAsync("제퓸 유형 " + model.ProductType);
                await sw.WriteLineAsync(string.Empty);
                await sw.WriteLineAsync("공개키 정보");
                await sw.WriteLineAsync(model.PublicKey);
                await sw.WriteLineAsync(string.Empty);
                await sw.WriteLineAsync("라이센스 정보");
                await sw.WriteLineAsync(model.LicenseInfo);
                // Closed before the email is sent, so the written text is flushed to disk before
                // the file is attached.
                sw.Close();

                string html;
                // "0" sends a body saying the license is already applied to the project; any other
                // value tells the recipient to paste the public key and license into the license
                // page, matching IssueAsync's two branches.
                if (issueType == "0")
                {
                   html = "<!DOCTYPE html>" + 
                         "<html lang=\"en\" xmlns:th=\"http://www.thymeleaf.org\">" +
                         "<head>" +
                         "    <meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\" />" +
                         "    <title>TestManager 라이센스 발송</title>" +
                         "    <link rel=\"stylesheet\" href=\"https://maxcdn.bootstrapcdn.com/bootstrap/3.3.2/css/bootstrap.min.css\" />" +
                         "</head>" +
                         "<body>" +
                         "<p>안녕하세요. " + model.Customer + "님</p>" +
                         " <p>요청하신 라이센스 정보를 보내 드립니다.</p>" +
                         " <p>첨부된 라이센스 정보는 이미 대상 프로젝트에 적용되어 있으니 바로 사용하시면 됩니다.</p>" +
                         "</body>" +
                         "</html>";
                }
                else
                {
                    html = "<!DOCTYPE html>" +
                         "<html lang=\"en\" xmlns:th=\"http://www.thymeleaf.org\">" +
                         "<head>" +
                         "    <meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\" />" +
                         "    <title>TestManager 라이센스 발송</title>" +
                         "    <link rel=\"stylesheet\" href=\"https://maxcdn.bootstrapcdn.com/bootstrap/3.3.2/css/bootstrap.min.css\" />" +
                         "</head>" +
                         "<body>" +
                         "<p>안녕하세요. " + model.Customer + "님</p>" +
                         " <p>요청하신 라이센스 정보를 보내 드립니다.</p>" +
                         " <p>첨부된 공개키와 라이센스 정보를 복사한 후 TestManager 라이센스 정보 페이지에 입력 후 저장하시면 됩니다.</p>" +
                         "</body>" +
                         "</html>";
                }
                // The written file goes as the attachment, and the message goes to the email given
                // in the model.
                await _emailService.SendAdminEmailAsync(to, subject, html, licenseFile);
            }
            catch (Exception ex)
            {
                _logger.LogError("SendEmail Error : " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }
        }
    }
}
