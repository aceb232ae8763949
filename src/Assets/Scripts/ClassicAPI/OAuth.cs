// OAuth signer of the API (API.cs); same signing as ClassicOAuth, reached through ServerMng.GetOAuth().
public class OAuth : ClassicOAuth
{
    public OAuth(string consumerKey, string consumerSecret) : base(consumerKey, consumerSecret)
    {
    }
}
