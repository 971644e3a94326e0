/*
 * Builds a paged response. It wraps the current page's items with the filter's page number and
 * size, computes the page count from the record total, and asks the URI service for next,
 * previous, first and last page links on the given route.
 */
using System;
using Backend.Helpers.Filters;
using Backend.Helpers.Wrappers;
using Backend.Services;

namespace Backend.Helpers
{
    public static class PaginationHelper
    {
        public static PagedResponse<System.Collections.Generic.List<T>> CreatePagedReponse<T>(
            System.Collections.Generic.List<T> pagedData, PaginationFilter validFilter, int totalRecords, IUriService uriService, string route)
        {
            var response = new PagedResponse<System.Collections.Generic.List<T>>(pagedData, validFilter.PageNumber,
                validFilter.PageSize);
            // The page count rounds up: 45 records at size 10 give 4.5, then 5.
            var totalPages = totalRecords / (double)validFilter.PageSize;
            int roundedTotalPages = Convert.ToInt32(Math.Ceiling(totalPages));
            // The next link exists only for pages from 1 up to, but not including, the last page,
            // so page 5 of 5 gets null.
            response.NextPage =
                validFilter.PageNumber >= 1 && validFilter.PageNumber < roundedTotalPages
                    ? uriService.GetPageUri(new PaginationFilter(validFilter.PageNumber + 1, validFilter.PageSize), route)
                    : null;
            // The previous link needs page 2 or higher and no higher than the page count, so page
            // 7 of 5 gets null.
            response.PreviousPage =
                validFilter.PageNumber - 1 >= 1 && validFilter.PageNumber <= roundedTotalPages
                    ? uriService.GetPageUri(new PaginationFilter(validFilter.PageNumber - 1, validFilter.PageSize), route)
                    : null;
            response.FirstPage = uriService.GetPageUri(new PaginationFilter(1, validFilter.PageSize), route);
            // With zero records the page count is 0, so this link points at page 0.
            response.LastPage = uriService.GetPageUri(new PaginationFilter(roundedTotalPages, validFilter.PageSize), route);
            response.TotalPages = roundedTotalPages;
            response.TotalRecords = totalRecords;
            return response;
        }
    }
}
