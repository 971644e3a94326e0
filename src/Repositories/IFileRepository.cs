/*
 * Declares file persistence: importing DataTable contents, one import also taking a sheet name,
 * and saving, listing, counting, deleting and fetching attachments by test id and test type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Backend.Helpers.Filters;
using Backend.Models;

namespace Backend.Repositories
{
    public interface IFileRepository
    {
        Task<bool> ImportApmDataDB(string sheetName, System.Data.DataTable dt);
        Task<bool> ImportAPIInfoDB(System.Data.DataTable dt);
        Task<bool> SaveAttachmentAsync(string id, string testType, string creator, string realfilePath, string fileName);
        /// <summary>
        /// Deletion is keyed by test id and type rather than by an attachment id, unlike
        /// GetBinaryFileAsync.
        /// </summary>
        Task<bool> DeleteAttachmentAsync(string testId, string testType);
        Task<string> GetBinaryFileAsync(string attachmentId);

        Task<List<Attachment>> GetAttachmentListAsync(string id, string testType, string fileType);

        Task<int> GetAttachmentCountAsync(string id, string testType);

    }
}
