// Stand-in for the cloud service's paging model: a page of items with its position and the number of pages.
using System.Collections.Generic;

namespace Noah.Cloud.Common.Public.Model
{
    public class ReadModel
    {
        public class Page
        {
            public Page() { }

            public Page(int skip, int take)
            {
                Skip = skip;
                Take = take;
            }

            public int Skip { get; set; }
            public int Take { get; set; }
        }
    }

    /// <summary>Base of every PagedCollectionOf... type.</summary>
    public class PagedCollection<T>
    {
        public List<T> Data { get; set; } = new List<T>();
        public int TotalPages { get; set; }
        public int TotalCount { get; set; }
        public ReadModel.Page Page { get; set; }
    }
}
