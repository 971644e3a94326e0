/*
 * Holds page number and size for paged queries, defaulting to page 1 of 20 items; the two-argument
 * constructor raises any page number below 1 to 1.
 */
namespace Backend.Helpers.Filters
{
    public class PaginationFilter
    {
        public int PageNumber { get; set; } = 1;
        public int PageSize { get; set; } = 20;

        public PaginationFilter()
        {
            this.PageNumber = 1;
            this.PageSize = 20;
        }

        public PaginationFilter(int pageNumber, int pageSize)
        {
            this.PageNumber = pageNumber < 1 ? 1 : pageNumber;
            this.PageSize = pageSize > 20 ? pageSize : pageSize;
        }
    }
}
