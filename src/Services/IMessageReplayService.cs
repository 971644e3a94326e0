/*
 * Declares storage and lookup of message replay records. It covers paged, filtered listing with a
 * matching count, create, update, delete and fetch by id, plus run ids, IP addresses and testers
 * for an execution date.
 */
using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.DefectDTO;
using Backend.Models.MessageReplayDTO;
using Backend.Models.RestBuilderDTO;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Backend.Services
{
    public interface IMessageReplayService
    {
        /// <summary>
        /// Returns a pair: the RestBuilder list for a run and a string-to-string dictionary.
        /// </summary>
        Task<Tuple<List<RestBuilder>, Dictionary<string, string>>> GetMessageReplayAllAync(string runId);
        /// <summary>
        /// Synchronous despite its name. Returns a seven-part tuple of the record, headers, two
        /// query parameter lists, a string, binary entries and variable details.
        /// </summary>
        Tuple<EditMessageReplay, List<RequestHeader>, List<RequestQueryParam>, List<RequestQueryParam>, string, List<RequestBinary>, List<VariableDetail>> GetApiSpecAsync(EditMessageReplay rb);
        Task<string> AddAsync(EditMessageReplay messageReplay);
        /// <summary>
        /// Updates take a RestBuilder model, while AddAsync takes an EditMessageReplay.
        /// </summary>
        Task<bool> UpdateAsync(string id, RestBuilder model);
        Task<bool> DeleteAsync(string id);
        Task<EditMessageReplay> GetByIdAsync(string id);
        Task<List<MessageReplayList>> GetAllAync(PaginationFilter filter, MessageReplayTestSearchCriteria searchCriteria);
        Task<int> GetCountAsync(MessageReplayTestSearchCriteria searchCriteria);
        Task<List<string>> GetRunIdAsync(string execDate);
        Task<List<string>> GetIpAddressAsync(string execDate);
        Task<List<string>> GetTesterAsync(string execDate);
    }
}
