using Backend.Helpers.Filters;
using Microsoft.AspNetCore.WebUtilities;

namespace Backend.Services
{
    /// <summary>
    /// Builds page links from the base URI, the route and the filter's page number and size.
    /// </summary>
    public class UriService : IUriService
    {
        private readonly string _baseUri;

        public UriService(string baseUri)
        {
            _baseUri = baseUri;
        }

        public Uri GetPageUri(PaginationFilter filter, string route)
        {
            string endpointUri = new Uri(string.Concat(_baseUri, route)).ToString();
            string modifiedUri = QueryHelpers.AddQueryString(endpointUri, "pageNumber", filter.PageNumber.ToString());
            modifiedUri = QueryHelpers.AddQueryString(modifiedUri, "pageSize", filter.PageSize.ToString());
            return new Uri(modifiedUri);
        }
    }
}
