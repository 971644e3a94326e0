/*
 * Declares building a page link from a pagination filter and a route.
 */
using Backend.Helpers.Filters;

namespace Backend.Services
{
    public interface IUriService
    {
        public Uri GetPageUri(PaginationFilter filter, string route);
    }
}
