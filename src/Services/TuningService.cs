using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.TuningDTO;
using Backend.Repositories;

namespace Backend.Services;

/// <summary>
/// Thin layer over the tuning repository.
/// </summary>
public class TuningService : ITuningService
{
    private readonly ITuningRepository _tuningRepository;

    public TuningService(ITuningRepository tuningRepository)
    {
        _tuningRepository = tuningRepository;
    }

    public async Task<List<TuningList>> GetAllAsync(PaginationFilter validFilter, DefectSearchCriteria searchCriteria)
    {
        return await _tuningRepository.GetAllAsync(validFilter, searchCriteria);
    }

    public async Task<EditTuning> GetByIdAsync(string id, string testType, string openType)
    {
        return await _tuningRepository.GetByIdAsync(id, testType, openType);
    }

    public async Task<int> AddAsync(Tuning tuning)
    {
        return await _tuningRepository.AddAsync(tuning);
    }

    public async Task<bool> SaveAsync(Tuning tuning)
    {
        return await _tuningRepository.SaveAsync(tuning);
    }

    public async Task<int> GetCountAsync(DefectSearchCriteria searchCriteria)
    {
        return await _tuningRepository.GetCountAsync(searchCriteria);
    }

    public async Task<bool> SaveAttachmentAsync(string id, string creator, string fileName)
    {
        return await _tuningRepository.SaveAttachmentAsync(id, creator, fileName);
    }

    public async Task<List<Attachment>> GetAttachmentListAsync(string id, PaginationFilter validFilter)
    {
        return await _tuningRepository.GetAttachmentListAsync(id, validFilter);
    }

    public async Task<int> GetAttachmentCountAsync(string id)
    {
        return await _tuningRepository.GetAttachmentCountAsync(id);
    }

    public async Task<bool> DeleteAttachmentAsync(string attachmentId)
    {
        return await _tuningRepository.DeleteAttachmentAsync(attachmentId);
    }

    public async Task<string> GetBinaryFileAsync(string attachmentId)
    {
        return await _tuningRepository.GetBinaryFileAsync(attachmentId);
    }

    public async Task<string> GetTuningCountAsync(string id, string testType)
    {
        return await _tuningRepository.GetTuningCountAsync(id, testType);
    }

    public async Task<string> GetNewTuningIdAsync(string id, string testType)
    {
        return await _tuningRepository.GetNewTuningIdAsync(id, testType);
    }

    public async Task<string> GetExistingTuningIdAsync(string id, string testType)
    {
        return await _tuningRepository.GetExistingTuningIdAsync(id, testType);
    }

    public async Task<List<string>> GetTestTypeAsync()
    {
        return await _tuningRepository.GetTestTypeAsync();
    }
}
