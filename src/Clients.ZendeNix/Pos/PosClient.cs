/*
 * Manages sales points through the service's account endpoints, using its own authenticated
 * RestClient configured the same way as the payment client. Both calls turn an unsuccessful
 * response into an exception, so a single catch block logs every failure. After a failure, the
 * list call returns an empty list and the create call returns null.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Clients.ZendeNix.Extensions;
using Clients.ZendeNix.Models;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Serilog;

namespace Clients.ZendeNix.Pos
{
    public class PosClient : IPosClient
    {
        private readonly RestClient _restClient;
        private readonly ILogger _logger;

        private const string PosListPath = "api/s1/accounts";

        private const string PosCreatePath = "api/s1/account/create";

        public PosClient(ILogger logger, Settings settings, Func<HttpMessageHandler, HttpMessageHandler> configureMessageHandler = null)
        {
            _logger = logger;

            // This ServicePointManager setting is static, so it applies process-wide, as in
            // PaymentClient.
            ServicePointManager.UseNagleAlgorithm = false;
            var restOptions = new RestClientOptions
            {
                BaseUrl = settings.Server,
                MaxTimeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds,
                FollowRedirects = true,
                MaxRedirects = 2,
                ThrowOnDeserializationError = false,
                Expect100Continue = true,
                ConfigureMessageHandler = configureMessageHandler,
            };

            _restClient = new RestClient(restOptions)
            {
                Authenticator = new Base.Authenticator(settings.ApiKey, settings.UserToken)
            };

            _restClient.UseNewtonsoftJson();
        }

        public List<PosResponse> GetPosList()
        {
            try
            {
                var request = new RestRequest
                {
                    Resource = PosListPath,
                    Method = Method.Get,
                    Timeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds
                };

                var response = _restClient.Execute<List<PosResponse>>(request, _logger);

                // Throwing routes HTTP errors into the catch below, with the response body as the
                // message; IsSuccessful is also false for the wrapper's fallback response after a
                // transport exception, whose Content is null.
                if (!response.IsSuccessful)
                {
                    throw new Exception(response.Content);
                }

                return response.Data;
            }
            catch (Exception e)
            {
                _logger?.Error(e, "При запросе списка касс произошел сбой: {ExMessage}", e.Message);
            }

            // Reached only after a logged failure, so an empty list here looks the same as an
            // account with no sales points.
            return new List<PosResponse>();
        }

        public PosResponse CreatePost(string posName)
        {
            try
            {
                var request = new RestRequest
                {
                    Resource = PosCreatePath,
                    Method = Method.Post,
                    Timeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds
                }.AddJsonBody(new { pos_name = posName }, "application/json");

                var response = _restClient.Execute<PosResponse>(request, _logger);

                // Follows the same pattern as GetPosList: any unsuccessful response becomes an
                // exception whose message is the response body.
                if (!response.IsSuccessful)
                {
                    throw new Exception(response.Content);
                }

                return response.Data;
            }
            catch (Exception e)
            {
                _logger?.Error(e, "При запросе создания кассы произошел сбой: {ExMessage}", e.Message);
            }

            // Null signals any failure; the cause appears only in the log.
            return null;

        }
    }
}
