/*
 * Declares the asynchronous contract for tuning records: paged listing and counting under shared
 * search criteria, lookup, adding and saving, attachment handling, and tuning identifier queries.
 * Every member returns a Task.
 */
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.TuningDTO;

namespace Backend.Services
{
    public interface ITuningService
    {
        /// <summary>
        /// Takes the same DefectSearchCriteria as GetCountAsync, so a page of results and its total
        /// can come from one set of criteria.
        /// </summary>
        Task<List<TuningList>> GetAllAsync(PaginationFilter validFilter, DefectSearchCriteria searchCriteria);
        Task<EditTuning> GetByIdAsync(string id, string testType, string openType);
        Task<int> AddAsync(Tuning tuning);
        Task<bool> SaveAsync(Tuning tuning);
        Task<int> GetCountAsync(DefectSearchCriteria searchCriteria);       
        Task<bool> SaveAttachmentAsync(string id, string creator, string fileName);
        /// <summary>
        /// Pairs with GetAttachmentCountAsync, which takes the same id without the pagination
        /// filter.
        /// </summary>
        Task<List<Attachment>> GetAttachmentListAsync(string id, PaginationFilter validFilter);
        Task<int> GetAttachmentCountAsync(string id);
        Task<bool> DeleteAttachmentAsync(string attachmentId);
        Task<string> GetBinaryFileAsync(string attachmentId);
        Task<string> GetTuningCountAsync(string id, string testType);
        Task<string> GetNewTuningIdAsync(string id, string testType);
        Task<string> GetExistingTuningIdAsync(string id, string testType);
        Task<List<string>> GetTestTypeAsync();
    }
}
