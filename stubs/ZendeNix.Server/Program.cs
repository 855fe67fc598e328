// Заглушка (stand-in) сервера ZendeNix для тестов и примера: кассы и операции хранятся в памяти,
// деньги не переводятся, а вызов POST pay/{qrKey} заменяет приложение покупателя.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Clients.ZendeNix.Enums;
using Clients.ZendeNix.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZendeNix.Server
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// Собирает приложение: адрес (--urls), ApiKey и UserToken берутся из конфигурации
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var apiKey = app.Configuration["ApiKey"];
            var userToken = app.Configuration["UserToken"];
            var points = new List<PosResponse>();
            var operations = new List<Operation>();

            app.UseWebSockets();

            var merchant = app.MapGroup("").AddEndpointFilter(async (context, next) =>
            {
                var headers = context.HttpContext.Request.Headers;
                if (headers["api-key"] != apiKey || headers["user-token"] != userToken)
                {
                    return Error(ResponseCodeError.InvalidKey, "Неверный ключ");
                }

                return await next(context);
            });

            merchant.MapPost("api/s1/account/create", async (HttpRequest request) =>
            {
                var posName = (string)(await ReadBody(request))["pos_name"];
                if (string.IsNullOrEmpty(posName))
                {
                    return Error(ResponseCodeError.InvalidRequestParameters, "Не указано имя кассы");
                }

                var pos = new PosResponse { Code = ResponseCode.Ok, PosName = posName, PosKey = NewKey(), IsEnabled = true };
                lock (operations)
                {
                    points.Add(pos);
                }

                return Answer(pos);
            });

            merchant.MapGet("api/s1/accounts", () =>
            {
                lock (operations)
                {
                    return Answer(points);
                }
            });

            merchant.MapPost("api/s1/operation/create", async (HttpRequest request) =>
            {
                var body = await ReadBody(request);
                var cost = (decimal?)body["cost"] ?? 0;
                var lifetime = (int?)body["lifetime"] ?? 0;
                var items = body["items"] as JArray;
                var posKey = (string)body["pos_key"];
                lock (operations)
                {
                    if (!points.Exists(pos => pos.PosKey == posKey))
                    {
                        return Error(ResponseCodeError.NotFoundPos, "Pos ключ не найден");
                    }

                    if (cost <= 0 || lifetime <= 0 || items == null || items.Count == 0)
                    {
                        return Error(ResponseCodeError.InvalidRequestParameters, "Неверные или недостаточные входные параметры");
                    }

                    var operation = new Operation
                    {
                        PosKey = posKey,
                        SaleToken = NewKey(),
                        QrKey = NewKey(),
                        Cost = cost,
                        Deadline = DateTime.UtcNow.AddSeconds(lifetime)
                    };
                    operations.Add(operation);

                    var socketServer = $"ws://{request.Host}/ws";
                    return Answer(new CreateResponse
                    {
                        Code = ResponseCode.Ok,
                        QrKey = operation.QrKey,
                        SaleToken = operation.SaleToken,
                        DataSocket = new SocketData { SocketServer = socketServer, WebWocketServer = socketServer, AccessToken = NewKey() }
                    });
                }
            });

            merchant.MapGet("operation/result", ([FromQuery(Name = "sale_token")] string saleToken) =>
            {
                lock (operations)
                {
                    var operation = operations.Find(item => item.SaleToken == saleToken);
                    if (operation == null)
                    {
                        return Error(ResponseCodeError.OperationNotFound, "Операция не найдена");
                    }

                    var status = operation.CurrentStatus;
                    return Answer(new CheckPaymentResponse
                    {
                        Code = ResponseCode.Ok,
                        SaleToken = operation.SaleToken,
                        Status = status,
                        Result = status == 1 ? true : (bool?)null,
                        DataPay = operation.DataPay
                    });
                }
            });

            merchant.MapPost("api/s1/operation/cancel", async (HttpRequest request) =>
            {
                var posKey = (string)(await ReadBody(request))["pos_key"];
                lock (operations)
                {
                    var operation = operations.LastOrDefault(item => item.PosKey == posKey);
                    if (operation == null || operation.CurrentStatus != 0)
                    {
                        return Error(ResponseCodeError.OperationNotFound, "Операция не найдена");
                    }

                    operation.Status = -2;
                    operation.Finished.TrySetResult(new OnPayCallbackResponce { SaleToken = operation.SaleToken, Result = false });
                    return Answer(new CancelResponse { Code = ResponseCode.Ok });
                }
            });

            merchant.MapPost("api/s1/operation/return", async (HttpRequest request) =>
            {
                var saleToken = (string)(await ReadBody(request))["sale_token"];
                lock (operations)
                {
                    var operation = operations.Find(item => item.SaleToken == saleToken);
                    if (operation == null || operation.DataPay == null)
                    {
                        return Error(ResponseCodeError.OperationNotFound, "Операция не найдена");
                    }

                    if (operation.Status == 2)
                    {
                        return Error(ResponseCodeError.OperationInReturnStatus, "Операция уже находится в статусе возврат");
                    }

                    operation.Status = 2;
                    return Answer(new ReturnResponse { Code = ResponseCode.Ok });
                }
            });

            // Сторона покупателя: оплата по QR-коду вместо приложения ZendeNix
            app.MapPost("pay/{qrKey}", (string qrKey) =>
            {
                lock (operations)
                {
                    var operation = operations.Find(item => item.QrKey == qrKey);
                    if (operation == null)
                    {
                        return Error(ResponseCodeError.OperationNotFound, "Операция не найдена");
                    }

                    if (operation.CurrentStatus != 0)
                    {
                        return Error(ResponseCodeError.OperationDeprecated, "Операция устарела");
                    }

                    operation.Status = 1;
                    operation.DataPay = new DataPay { StartCost = operation.Cost, Cost = operation.Cost, TotalCost = operation.Cost };
                    operation.Finished.TrySetResult(new OnPayCallbackResponce { SaleToken = operation.SaleToken, Result = true, DataPay = operation.DataPay });
                    return Answer(new ResponseBase { Code = ResponseCode.Ok });
                }
            });

            // Веб-сокет: клиент присылает {"sale_token": "..."} и получает одно сообщение, когда операция оплачена или отменена
            app.Map("ws", async (HttpContext context) =>
            {
                if (!context.WebSockets.IsWebSocketRequest)
                {
                    context.Response.StatusCode = StatusCodes.Status400BadRequest;
                    return;
                }

                using (var socket = await context.WebSockets.AcceptWebSocketAsync())
                {
                    var buffer = new byte[4096];
                    var received = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), context.RequestAborted);
                    var callbackRequest = JsonConvert.DeserializeObject<OnPayCallbackRequest>(Encoding.UTF8.GetString(buffer, 0, received.Count));

                    Operation operation;
                    lock (operations)
                    {
                        operation = operations.Find(item => item.SaleToken == callbackRequest?.SaleToken);
                    }

                    if (operation != null)
                    {
                        var callback = await operation.Finished.Task.WaitAsync(context.RequestAborted);
                        var message = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(callback));
                        await socket.SendAsync(new ArraySegment<byte>(message), WebSocketMessageType.Text, true, context.RequestAborted);
                    }

                    await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "exit", CancellationToken.None);
                }
            });

            return app;
        }

        private static async Task<JObject> ReadBody(HttpRequest request)
        {
            using (var reader = new StreamReader(request.Body))
            {
                return JObject.Parse(await reader.ReadToEndAsync());
            }
        }

        private static string NewKey()
        {
            return Guid.NewGuid().ToString("N");
        }

        private static IResult Error(ResponseCodeError codeError, string error)
        {
            return Answer(new ResponseBase { Code = ResponseCode.Error, CodeError = codeError, Error = error });
        }

        /// <summary>
        /// Ответ HTTP 200 с JSON от Newtonsoft.Json, чтобы поля назывались так, как их читает клиент
        /// </summary>
        private static IResult Answer(object value)
        {
            return Results.Content(JsonConvert.SerializeObject(value), "application/json");
        }
    }
}
