/*
 * Declares file operations: importing templates from in-memory streams, saving uploaded form files
 * into directories or projects, fetching files from a subdirectory, sending a file to a server,
 * and keeping attachments keyed by an id and a test type. Each upload and save reports its outcome
 * as a bool. The attachment members form a set of save, list, count, delete and fetch-content
 * calls.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Backend.Models;
using System.IO;

namespace Backend.Services
{
    public interface IFileService
    {
        Task<bool> UploadApiMgmtTemplateAsync(MemoryStream stream);
        /// <summary>
        /// Unlike the other template uploads, this one also takes a filter string alongside the
        /// stream.
        /// </summary>
        Task<bool> UploadApmDataTemplateAsync(MemoryStream stream, string filter);
        Task<bool> UploadPerformanceTestCaseTemplateAsync(MemoryStream stream);
        Task<bool> UploadScenarioTestCaseTemplateAsync(MemoryStream stream);
        Task<bool> UploadUserMgmtTemplateAsync(MemoryStream stream);
        Task<bool> UploadPostManJsonFileAsync(string projectName, string fileName);
        (string contentType, byte[] arry, string fileName) FetchFiles(string subDirectory);
        Task<bool> SaveFileAsync(IFormFile formFile, string subDirectory);
        Task<bool> SaveFileToProjectAsync(IFormFile formFile, string id, string testCase, string tester);
        Task<bool> SaveCsvFileToProjectAsync(IFormFile csvFile, string testCase);
        bool Send(string server, string fileName);
        string ConvertFileToStringList(string id, string testCase);
        Task<bool> SaveAttachmentAsync(string id, string testType, string creator, string realfilePath, string fileName);
        /// <summary>
        /// Takes a fileType argument on top of the id and test type pair that the count and delete
        /// members use.
        /// </summary>
        Task<List<Attachment>> GetAttachmentListAsync(string id, string testType, string fileType);
        Task<int> GetAttachmentCountAsync(string id, string testType);
        Task<bool> DeleteAttachmentAsync(string id, string testType);
        Task<string> GetBinaryFileAsync(string attachmentId);
        Task<bool> SaveFileListAsync(List<IFormFile> formFiles, string subDirectory);
    }
}
