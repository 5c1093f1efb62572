namespace PDFReview
{
    /// <summary>
    /// The environment the services are called in.
    /// </summary>
    public enum Env
    {
        Prod
    }
}
