namespace EMSPR.Model
{
    /// <summary>
    /// Paging and sorting of a search list; totalnum is set by the query that reads the page.
    /// </summary>
    public class PageInfo
    {
        public int pageNum { get; set; } = 1;
        public int pageSize { get; set; } = 10;
        public string sortItem { get; set; }
        public string sortType { get; set; }
        public int totalnum { get; set; }
    }
}
