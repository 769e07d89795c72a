/*
 * Binds paging parameters from the query string, defaulting to page 1 with 10 items.
 */
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;

namespace api.Dtos
{
    public class PagedRequestDto
    {
        private const int MaxPageSize = 100;

        [FromQuery(Name = "pageNumber")]
        public int PageNumber { get; set; } = 1;

        private int _pageSize = 10;
        [FromQuery(Name = "pageSize")]
        public int PageSize
        {
            get => _pageSize;
            // Values above 100 are clamped to 100, e.g. pageSize=500 gives 100; zero or negative
            // values pass through unchanged.
            set => _pageSize = (value > MaxPageSize) ? MaxPageSize : value;
        }
    }
}
