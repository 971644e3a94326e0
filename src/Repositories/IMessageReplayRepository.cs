/*
 * Declares message replay storage: add returns a string id, update and delete work by id, paged
 * search pairs with a criteria count, and per-run or per-date lookups return RestBuilder entries,
 * run ids, IP addresses or testers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Backend.Helpers.Filters;
using Backend.Models;
using Backend.Models.MessageReplayDTO;

namespace Backend.Repositories
{
    public interface IMessageReplayRepository
    {
        Task<string> AddAsync(EditMessageReplay messageReplay);

        Task<bool> UpdateAsync(string id, RestBuilder model);

        Task<bool> DeleteAsync(string id);

        Task<EditMessageReplay> GetByIdAsync(string id);

        Task<List<MessageReplayList>> GetAllAync(PaginationFilter filter, MessageReplayTestSearchCriteria searchCriteria);

        Task<int> GetCountAsync(MessageReplayTestSearchCriteria searchCriteria);

        /// <summary>
        /// Returns a Tuple pairing the RestBuilder list with a string dictionary, read through
        /// Item1 and Item2.
        /// </summary>
        Task<Tuple<List<RestBuilder>, Dictionary<string, string>>> GetMessageReplayAllAync(string runId);

        Task<List<string>> GetRunIdAsync(string execDate);

        Task<List<string>> GetIpAddressAsync(string execDate);
        
        Task<List<string>> GetTesterAsync(string execDate);

    }
}
