/*
 * Declares the asynchronous contract for defects and their attachments, shaped like the tuning
 * repository. An id with a testType drives counts and id lookups, and paged lists pair with count
 * members over a DefectSearchCriteria.
 */
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.DefectDTO;
using System.Threading.Tasks;

namespace Backend.Services
{
    public interface IDefectService
    {
        Task<List<DefectList>> GetAllAsync(PaginationFilter filter, DefectSearchCriteria searchCriteria);
        /// <summary>
        /// AddAsync returns an int while UpdateAsync returns a bool, and unlike
        /// ITestRepository.UpdateAsync the update takes no separate id argument.
        /// </summary>
        Task<int> AddAsync(Defect defect);
        Task<bool> UpdateAsync(Defect defect);
        Task<EditDefect> GetByIdAsync(string id, string testType, string openType);
        Task<int> GetCountAsync(DefectSearchCriteria searchCriteria);
        Task<bool> SaveAttachmentAsync(string id, string creator, string fileName);
        /// <summary>
        /// The filter comes first here, the reverse of ITuningRepository.GetAttachmentListAsync, so
        /// argument order differs between the two.
        /// </summary>
        Task<List<Attachment>> GetAttachmentListAsync(PaginationFilter filter, string id);
        Task<int> GetAttachmentCountAsync(string id);
        Task<bool> DeleteAttachmentAsync(string attachmentId);
        Task<string> GetBinaryFileAsync(string attachmentId);
        Task<string> GetDefectCountAsync(string id, string testType);
        Task<string> GetNewDefectIdAsync(string id, string testType);
        Task<string> GetExistingDefectIdAsync(string id, string testType);
        Task<List<string>> GetTestTypeAsync();
        /// <summary>
        /// Paged like GetAllAsync, with GetRelatedDefectListCountAsync taking the same criteria but
        /// no filter.
        /// </summary>
        Task<List<DefectList>> GetRelatedDefectList(PaginationFilter validFilter, DefectSearchCriteria searchCriteria);
        Task<int> GetRelatedDefectListCountAsync(DefectSearchCriteria searchCriteria);
    }
}
