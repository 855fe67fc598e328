/*
 * Talks to the payment service over HTTP and a websocket. The constructor builds one authenticated
 * RestClient from Settings. Each operation then builds a request with its own path, method and
 * timeout, sends it through the logging Execute extension (or SafeExecute with long retries for
 * refunds), and returns the deserialized body. Exceptions thrown while preparing or sending are
 * logged and turned into a response with Code set to Error and the exception message.
 * SubscrubeOnPayCallback blocks the calling thread on a caller-supplied event until a payment
 * message, a disconnection or the caller ends the wait.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Reactive.Linq;
using System.Threading;
using Clients.ZendeNix.Enums;
using Clients.ZendeNix.Extensions;
using Clients.ZendeNix.Models;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Serilog;
using Websocket.Client;

namespace Clients.ZendeNix.Payment
{
    public class PaymentClient : IPaymentClient
    {
        public ILogger Logger { get; set; }
        public RestClient RestClient { get; set; }
        
        public Settings Settings { get; }

        private const string PaymentCreatePath = "api/s1/operation/create";
        private const string PaymentCancelPath = "api/s1/operation/cancel";
        private const string PaymentReturnPath = "api/s1/operation/return";
        private const string PaymentCheckStatusPath = "/operation/result";
        
        public PaymentClient(ILogger logger, Settings settings, Func<HttpMessageHandler, HttpMessageHandler> configureMessageHandler = null)
        {
            Logger = logger;
            this.Settings = settings;
            
            // This is a static ServicePointManager setting, so it applies process-wide and not
            // only to this client.
            ServicePointManager.UseNagleAlgorithm = false;
            // Sets a ten-second client-wide timeout and at most two redirects, and reports
            // deserialization errors on the response rather than throwing them;
            // configureMessageHandler lets the caller wrap the HTTP handler.
            var restOptions = new RestClientOptions
            {
                BaseUrl = this.Settings.Server,
                MaxTimeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds,
                FollowRedirects = true,
                MaxRedirects = 2,
                ThrowOnDeserializationError = false,
                Expect100Continue = true,
                ConfigureMessageHandler = configureMessageHandler,
            };

            // Every request sent through this client carries the api-key and user-token headers
            // added by the Authenticator.
            RestClient = new RestClient(restOptions)
            {
                Authenticator = new Base.Authenticator(this.Settings.ApiKey, this.Settings.UserToken)
            };

            // Newtonsoft serialization is used so the JsonProperty names on the models, including
            // OrderItem inside the create body, are honoured.
            RestClient.UseNewtonsoftJson();
        }

        /// <summary>
        /// Создание транзакции оплаты
        /// </summary>
        /// <param name="cost">Стоимость товаров в корзине</param>
        /// <param name="items">Список товаров в корзине</param>
        /// <returns></returns>
        public CreateResponse Create(decimal cost, List<OrderItem> items)
        {
            try
            {
                // Posts cost, the items list, lifetime taken from Settings.PayLifetimeInSecond and
                // pos_key from Settings.PosKey, with a five-second request timeout.
                var request = new RestRequest
                {
                    Resource = PaymentCreatePath,
                    Method = Method.Post,
                    Timeout = (int)TimeSpan.FromSeconds(5).TotalMilliseconds
                }.AddJsonBody(new { cost, lifetime = Settings.PayLifetimeInSecond, items, pos_key = Settings.PosKey }, "application/json");

                var response = RestClient.Execute<CreateResponse>(request, Logger);
                // The extension absorbs transport exceptions into a response without Data, so in
                // that case null is returned here rather than the error object built in the catch.
                return response.Data;
            }
            catch (Exception e)
            {
                Logger.Error(e, "При создании оерации оплаты произошел сбой: {ExMessage}", e.Message);

                // No service code exists for an exception caught here, so CodeError stays None
                // while Code marks the failure.
                return new CreateResponse()
                {
                    Code = ResponseCode.Error,
                    CodeError = ResponseCodeError.None,
                    Error = e.Message
                };
            }
        }
        
        /// <summary>
        /// Отмена последней операции
        /// </summary>
        public CancelResponse Cancel()
        {
            try
            {
                // Only pos_key is sent, so the service decides which operation counts as the last
                // one for this sales point.
                var request = new RestRequest
                {
                    Resource = PaymentCancelPath,
                    Method = Method.Post,
                    Timeout = (int)TimeSpan.FromSeconds(30).TotalMilliseconds
                }.AddJsonBody(new { pos_key = Settings.PosKey }, "application/json");

                return RestClient.Execute<CancelResponse>(request, Logger).Data;
            }
            catch (Exception e)
            {
                Logger.Error(e, "при отмене последней операции произошел сбой: {ExMessage}", e.Message);

                return new CancelResponse()
                {
                    Code = ResponseCode.Error,
                    CodeError = ResponseCodeError.None,
                    Error = e.Message
                };
            }
        }

        /// <summary>
        /// Возврат средств за оплаченную операцию
        /// </summary>
        /// <param name="saleToken"></param>
        /// <returns></returns>
        public ReturnResponse Return(string saleToken)
        {
            try
            {
                
                var request = new RestRequest
                {
                    Resource = PaymentReturnPath,
                    Method = Method.Post,
                    Timeout = (int)TimeSpan.FromSeconds(30).TotalMilliseconds
                }.AddJsonBody(new { sale_token = saleToken }, "application/json");

                // Refunds go through SafeExecute with 25 retries spaced 25 seconds apart: up to 26
                // attempts and 625 seconds of waiting alone, so this call can block the caller for
                // over ten minutes.
                return RestClient.SafeExecute<ReturnResponse>(request, Logger, 25, 25).Data;
            }
            catch (Exception e)
            {
                Logger.Error(e, "При возврате средств за оплаченную операцию произошел сбой: {ExMessage}", e.Message);

                return new ReturnResponse()
                {
                    Code = ResponseCode.Error,
                    CodeError = ResponseCodeError.None,
                    Error = e.Message
                };
            }
        }

        /// <summary>
        /// Проверка статуса операции
        /// </summary>
        /// <param name="saleToken"></param>
        /// <returns></returns>
        public CheckPaymentResponse CheckPayment(string saleToken)
        {
            try
            {
                var request = new RestRequest
                {
                    Resource = PaymentCheckStatusPath,
                    Method = Method.Get,
                    Timeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds
                }.AddQueryParameter("sale_token", saleToken);

                return RestClient.Execute<CheckPaymentResponse>(request, Logger).Data;
            }
            catch (Exception e)
            {
                Logger.Error(e, "При проверки статуса платежа произошел сбой: {ExMessage}", e.Message);

                // Result is left null, the same value a real response has when the operation has
                // not completed.
                return new CheckPaymentResponse()
                {
                    Code = ResponseCode.Error,
                    CodeError = ResponseCodeError.None,
                    Error = e.Message,
                    Result = default
                };
            }
        }

        /// <summary>
        /// Blocks the caller: it returns only after exitEvent is set and the socket is stopped. The
        /// event is set by a text message, by a disconnection or by the caller; if it is already
        /// set, the wait returns at once.
        /// </summary>
        public void SubscrubeOnPayCallback(string socketServer, string saleToken, Action<OnPayCallbackResponce> callback, ManualResetEvent exitEvent)
        {
            var callbackRequest = new OnPayCallbackRequest {SaleToken = saleToken};

            using (var client = new WebsocketClient(new Uri(socketServer)))
            {
                // With reconnection off, a dropped connection ends the subscription through the
                // disconnection handler instead of reconnecting.
                client.IsReconnectionEnabled = false;

                client.ReconnectionHappened.Subscribe(info =>
                    Logger?.Information("Reconnection happened, type: {Type}", info.Type));

                client.DisconnectionHappened.Subscribe(info =>
                {
                    // The event is set before logging, so the waiting thread is released on every
                    // disconnection, with or without an exception.
                    exitEvent.Set();

                    if (info.Exception != null)
                    {
                        Logger?.Error(info.Exception, "Disconnection happened: {ErrorMessage}", info.Exception.Message);
                        return;
                    }

                    Logger?.Information("Disconnection happened, type: {Type}", info.Type);
                });
                
                client.MessageReceived
                    .Where(msg => msg.MessageType == WebSocketMessageType.Text)
                    .Subscribe(msg =>
                    {
                        Logger?.Information("OnEvent: {Data}", msg.Text);
                        
                        try
                        {
                            // A null callback or unparseable JSON throws here and is only logged;
                            // the event is still set below, so even a failed message ends the
                            // wait.
                            callback.Invoke(JsonConvert.DeserializeObject<OnPayCallbackResponce>(msg.Text));
                        }
                        catch (Exception e)
                        {
                            Logger?.Error(e, e.Message);
                        }

                        exitEvent.Set();
                    });
                
                // The subscription request is sent only after Start completes and the client
                // reports that it is running; otherwise nothing is sent, and the wait relies on a
                // disconnection or the caller.
                client.Start().ContinueWith(task =>
                {
                    if (client.IsRunning)
                    {
                        client.Send(JsonConvert.SerializeObject(callbackRequest));
                        Logger?.Information("SubscrubeOnPayCallback client sending data: {@Data}", callbackRequest);
                    }
                    else
                    {
                        Logger?.Information("SubscrubeOnPayCallback client is not running");
                    }
                });
                
                exitEvent.WaitOne();

                // Closes the socket with a normal closure before the using block disposes the
                // client.
                client.Stop(WebSocketCloseStatus.NormalClosure, "exit");
            }
        }
    }
}
