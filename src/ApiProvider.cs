namespace PDFReview
{
    /// <summary>
    /// The service SendForReview reads file metadata from.
    /// </summary>
    public enum ApiProvider
    {
        BHAPI,
        DCAPI
    }
}
