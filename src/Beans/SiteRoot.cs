namespace PDFReview.Beans
{
    /// <summary>
    /// The site service's answer for a site.
    /// </summary>
    public class SiteRoot
    {
        public string id { get; set; }
    }
}
