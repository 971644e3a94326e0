/*
 * Declares the asynchronous data-access contract for tuning requests and their attachments.
 * Listing pairs GetAllAsync with GetCountAsync over a DefectSearchCriteria, and several lookups
 * take an id together with a testType. Attachments are saved, listed and counted under a request
 * id, while deletion and content reads use their own attachmentId.
 */
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.TuningDTO;
using System.Data;
using System.Threading.Tasks;

namespace Backend.Repositories
{
    public interface ITuningRepository
    {
        // 튜닝요청 관리
        Task<int> AddAsync(Tuning model);
        Task<EditTuning> GetByIdAsync(string id, string testType, string openType);
        Task<List<TuningList>> GetAllAsync(PaginationFilter validFilter, DefectSearchCriteria searchCriteria);
        Task<bool> SaveAsync(Tuning model);
        Task<int> GetCountAsync(DefectSearchCriteria searchCriteria);
        Task<bool> SaveAttachmentAsync(string id, string creator, string fileName);
        Task<List<Attachment>> GetAttachmentListAsync(string id, PaginationFilter validFilter);
        Task<bool> DeleteAttachmentAsync(string attachmentId);
        Task<string> GetBinaryFileAsync(string attachmentId);
        Task<string> GetTuningCountAsync(string id, string testType);
        Task<string> GetNewTuningIdAsync(string id, string testType);
        Task<string> GetExistingTuningIdAsync(string id, string testType);
        Task<List<string>> GetTestTypeAsync();
        Task<int> GetAttachmentCountAsync(string id);
        /// <summary>
        /// Returns an untyped DataTable rather than a list of models.
        /// </summary>
        Task<DataTable> GetRelatedTuningListAsync(string id, string testType);
    }
}
