/*
 * Wraps synchronous RestSharp execution so that exceptions become error responses instead of
 * propagating, and so that each call is timed and its outcome written to a Serilog logger. Both
 * Execute overloads check their arguments, run the request, build a fallback response from any
 * exception, and log through ExecuteToLog in their finally block. SafeExecute adds a Polly retry
 * policy on top of the generic Execute. It repeats the call while the response has no status code
 * or carries an exception.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Clients.ZendeNix.Models;
using Polly;
using RestSharp;
using Serilog;

namespace Clients.ZendeNix.Extensions
{
    public static class RestClientExtensions
    {
        private static void ExecuteToLog(RestClient client, RestRequest request, RestResponse response, ILogger logger, Stopwatch stopwatch)
        {
            try
            {
                // Splits form, query and body parameters into an anonymous object for structured
                // logging; when there is no body parameter, FirstOrDefault yields a default tuple,
                // so RequestBody is null.
                var requestToLog = new
                {
                    Resource = request.Resource,
                    Parameters = request
                        .Parameters?
                        .Where(i => i.Type == ParameterType.GetOrPost)
                        .Select(item => (item.Name, item.Value)),
                    QueryParameters = request
                        .Parameters?
                        .Where(i => i.Type == ParameterType.QueryString)
                        .Select(item => (item.Name, item.Value)),
                    RequestBody = request
                        .Parameters?
                        .Where(i => i.Type == ParameterType.RequestBody)
                        .Select(item => (item.Name, item.Value))
                        .FirstOrDefault().Value
                };

                var responseToLog = new
                {
                    Time = stopwatch.Elapsed,
                    StatusCode = response?.StatusCode,
                    Content = response?.Content,
                    ErrorMessage = response?.ErrorMessage,
                    ResponseUri = response?.ResponseUri
                };

                // Three outcomes are logged: no response at all, a failed or exception-bearing
                // response at error level, and a successful response at information level with
                // full request and response details.
                if (response == null)
                {
                    logger?.Error("{@Time} {Method} {AbsolutePath} failed.",
                        stopwatch,
                        request.Method, client.BuildUri(request).AbsolutePath);
                }
                else if (response.ErrorException != null || !response.IsSuccessful)
                {
                    // This is an exact type comparison, so only TaskCanceledException itself gets
                    // the short timeout message without request and response dumps; its subclasses
                    // fall through to the detailed error.
                    if (response.ErrorException?.GetType() == typeof(TaskCanceledException))
                    {
                        logger.Error("{@Time} {Method} {AbsolutePath} failed: Response timed out.",
                            stopwatch,
                            request.Method, client.BuildUri(request).AbsolutePath);

                        return;
                    }

                    logger.Error(response.ErrorException, "{Method} {AbsolutePath} failed.\n" +
                                                          "{@Request}\n" +
                                                          "{@Response}",
                        request.Method, client.BuildUri(request).AbsolutePath,
                        requestToLog,
                        responseToLog);
                }
                else
                {
                    logger?.Information(response.ErrorException, "{Method} {AbsolutePath}\n" +
                                                                 "{@Request}\n" +
                                                                 "{@Response}",
                        request.Method, client.BuildUri(request).AbsolutePath,
                        requestToLog,
                        responseToLog);
                }
            }
            catch (Exception e)
            {
                // Failures while building or writing the log entry are caught here, so they do not
                // escape from the caller's finally block.
                logger?.Error(e, e.Message);
            }
        }

        public static RestResponse<T> Execute<T>(this RestClient client, RestRequest request, ILogger logger)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // This is assigned in both the try and the catch before the finally runs, so
            // ExecuteToLog sees whichever response is being returned.
            RestResponse<T> restResponse = null;
            var stopWatch = Stopwatch.StartNew();

            try
            {
                return restResponse = client.Execute<T>(request);
            }
            catch (Exception e)
            {
                // Any exception from the call becomes a response with StatusCode 0 and no Data,
                // which SafeExecute treats as retryable.
                return restResponse = new RestResponse<T>()
                {
                    ErrorException = e,
                    ErrorMessage = e.Message
                };
            }
            finally
            {
                stopWatch.Stop();
                ExecuteToLog(client, request, restResponse, logger, stopWatch);
            }
        }
        
        public static RestResponse Execute(this RestClient client, RestRequest request, ILogger logger)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            RestResponse restResponse = null;
            var stopWatch = Stopwatch.StartNew();

            try
            {
                return restResponse = client.Execute(request);
            }
            catch (Exception e)
            {
                // This is the same fallback as the generic overload: the exception is carried on
                // the response instead of being thrown.
                return restResponse = new RestResponse()
                {
                    ErrorException = e,
                    ErrorMessage = e.Message
                };
            }
            finally
            {
                stopWatch.Stop();
                ExecuteToLog(client, request, restResponse, logger, stopWatch);
            }
        }

        public static RestResponse<T> SafeExecute<T>(this RestClient client, RestRequest request, ILogger logger, int retryCount = 5, int sleepSeconds = 1)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            // Retries when StatusCode is 0, meaning no HTTP status arrived, or when ErrorException
            // is set, waiting a fixed sleepSeconds between attempts; any other response is
            // returned at once.
            var syncPolicy = Policy
                .HandleResult<RestResponse<T>>(item => item.StatusCode == 0)
                .OrResult(item => item.ErrorException != null)
                .WaitAndRetry(retryCount, item => TimeSpan.FromSeconds(sleepSeconds), (restResponse, timeSpan, retryNumber, context) =>
                {
                    // Runs before each wait; with retryCount 5 and sleepSeconds 1 there are at
                    // most 6 attempts and five one-second pauses.
                    logger.Information("Request failed. HttpStatusCode={StatusCode}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}. Uri={ResponseUri}; RequestResponse={Content}", restResponse.Result.StatusCode, timeSpan, retryNumber, restResponse.Result.ResponseUri, restResponse.Result.Content);
                });

            // After the last retry, the final response is returned even if it still failed; the
            // policy handles results only, so thrown exceptions such as a null request propagate.
            return syncPolicy.Execute(() => client.Execute<T>(request, logger));
        }
    }
}
