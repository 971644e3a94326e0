/*
 * License contract: ValidateAsync yields a TestManagerLicense, and IssueAsync returns a
 * CreateLicense for a given issue type.
 */
using System.Threading.Tasks;
using Backend.Models;

namespace Backend.Helpers.License
{
    public interface ILicenseManager
    {
        Task<TestManagerLicense> ValidateAsync();
        Task<CreateLicense> IssueAsync(CreateLicense model, string issueType);
    }
}
