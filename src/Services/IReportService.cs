/*
 * Declares report generation from search criteria, with the report returned as raw bytes.
 */
using Backend.Models.ReportDTO;
using System.Threading.Tasks;

namespace Backend.Services
{
    public interface IReportService
    {
        Task<byte[]> GenerateReportAsync(SearchCriteria searchCriteria);
    }
}
