/*
 * Declares the defect store contract: paged listing and counting driven by DefectSearchCriteria,
 * add and update of Defect entities, lookup of an EditDefect by id, test type and open type,
 * attachment handling, and defect id helpers keyed by id and test type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.DefectDTO;

namespace Backend.Repositories
{
    public interface IDefectRepository
    {
        Task<List<DefectList>> GetAllAsync(PaginationFilter filter, DefectSearchCriteria searchCriteria);

        Task<bool> UpdateAsync(Defect defect);

        /// <summary>
        /// AddAsync returns an int while UpdateAsync returns a bool, so callers check success
        /// differently for each.
        /// </summary>
        Task<int> AddAsync(Defect defect);

        Task<EditDefect> GetByIdAsync(string id, string testType, string openType);

        Task<int> GetCountAsync(DefectSearchCriteria searchCriteria);

        Task<bool> SaveAttachmentAsync(string id, string creator, string fileName);

        Task<List<Attachment>> GetAttachmentListAsync(PaginationFilter filter, string id);

        Task<int> GetAttachmentCountAsync(string id);

        Task<bool> DeleteAttachmentAsync(string attachmentId);

        Task<string> GetBinaryFileAsync(string attachmentId);

        Task<string> GetDefectCountAsync(string id, string testType);

        Task<string> GetNewDefectIdAsync(string id, string testType);
        
        Task<string> GetExistingDefectIdAsync(string id, string testType);

        Task<List<string>> GetTestTypeAsync();        

        /// <summary>
        /// Related defects pair with GetRelatedDefectListCountAsync as GetAllAsync pairs with
        /// GetCountAsync: same criteria, separate count.
        /// </summary>
        Task<List<DefectList>> GetRelatedDefectList(PaginationFilter validFilter, DefectSearchCriteria searchCriteria);

        Task<int> GetRelatedDefectListCountAsync(DefectSearchCriteria searchCriteria);
    }
}
