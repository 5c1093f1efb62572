namespace AuthModule
{
    /// <summary>
    /// Keys of the token map that AuthClient.GetOauthTokens returns.
    /// </summary>
    public enum OauthTokenDataE
    {
        ACCESS_TOKEN
    }
}
