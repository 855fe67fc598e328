/*
 * Attaches the configured api key and user token as request headers on each call made through a
 * RestClient using this authenticator; a null request is left untouched, and the default ValueTask
 * returned is already complete.
 */
using System.Threading.Tasks;
using RestSharp;
using RestSharp.Authenticators;

namespace Clients.ZendeNix.Base
{
    public class Authenticator : IAuthenticator
    {
        private const string ApiKeyHeaderName = "api-key";

        private const string UserTokenHeaderName = "user-token";

        private readonly string ApiKey;
        private readonly string UserToken;

        public Authenticator(string apiKey, string userToken)
        {
            ApiKey = apiKey;
            UserToken = userToken;
        }

        public ValueTask Authenticate(RestClient client, RestRequest request)
        {
            request?
                .AddHeader(ApiKeyHeaderName, ApiKey)
                .AddHeader(UserTokenHeaderName, UserToken);

            return default;
        }
    }
}
