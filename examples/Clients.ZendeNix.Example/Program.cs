/*
 * Runs a sample flow against a ZendeNix server given on the command line. It creates a point of
 * sale, lists all points, creates a payment for a two-item basket, subscribes to the payment
 * callback, checks the payment status and asks for a return. Every server answer passes through
 * Refused, and Main stops at the first missing or refused answer. The key of the created point is
 * written into the shared Settings before PaymentClient is built, so the payment calls run against
 * that point.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Clients.ZendeNix.Enums;
using Clients.ZendeNix.Models;
using Clients.ZendeNix.Payment;
using Clients.ZendeNix.Pos;
using Serilog;

namespace Clients.ZendeNix.Example
{
    /// <summary>
    /// Пример: касса, оплата корзины по QR-коду, ожидание оплаты и возврат
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // All three arguments are required; with fewer, only the usage line is printed and
            // nothing is sent.
            if (args.Length < 3)
            {
                Console.WriteLine("Аргументы: <адрес сервера> <api-key> <user-token>");
                return;
            }

            var logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();
            var settings = new Settings { Server = new Uri(args[0]), ApiKey = args[1], UserToken = args[2], PayLifetimeInSecond = 300 };

            var posClient = new PosClient(logger, settings);
            var pos = posClient.CreatePost("Касса примера");
            if (Refused(pos))
            {
                return;
            }

            Console.WriteLine("Кассы:");
            foreach (var item in posClient.GetPosList())
            {
                Console.WriteLine($"  {item.PosName}: {item.PosKey}, активна: {item.IsEnabled}");
            }

            settings.PosKey = pos.PosKey;
            var paymentClient = new PaymentClient(logger, settings);
            var items = new List<OrderItem>
            {
                new OrderItem { Title = "Кофе", Amount = 2, Price = 150 },
                new OrderItem { Title = "Круассан", Amount = 1, Price = 120 }
            };
            // The amount matches the basket total: 2 × 150 + 1 × 120 = 420.
            var payment = paymentClient.Create(420, items);
            if (Refused(payment))
            {
                return;
            }

            Console.WriteLine($"QR-ключ: {payment.QrKey}, токен операции: {payment.SaleToken}");
            // The printed command posts to pay/{QrKey} on the same server; on the stub server this
            // marks the operation paid, as the buyer's app would.
            Console.WriteLine($"Оплата покупателем на заглушке: curl -X POST {new Uri(settings.Server, "pay/" + payment.QrKey)}");

            // The handler reads DataPay with ?. because a callback may carry no DataPay, as the
            // stub's callback for a cancelled operation does. In that case the sum prints empty.
            paymentClient.SubscrubeOnPayCallback(payment.DataSocket.WebWocketServer, payment.SaleToken, callback =>
                Console.WriteLine($"Оплата: результат {callback.Result}, сумма {callback.DataPay?.TotalCost}"),
                new ManualResetEvent(false));

            var check = paymentClient.CheckPayment(payment.SaleToken);
            if (Refused(check))
            {
                return;
            }

            Console.WriteLine($"Статус операции: {check.Status}, результат: {check.Result}");

            var returnResponse = paymentClient.Return(payment.SaleToken);
            // The return result is printed only when it is accepted, because a refusal has already
            // been printed by Refused.
            if (!Refused(returnResponse))
            {
                Console.WriteLine($"Возврат: {returnResponse.Code}");
            }
        }

        /// <summary>
        /// Печатает отказ сервера, если он есть
        /// </summary>
        private static bool Refused(ResponseBase response)
        {
            if (response == null)
            {
                Console.WriteLine("Сервер не ответил");
                return true;
            }

            // A response that arrived but carries a non-Ok code is printed with its CodeError and
            // Error text.
            if (response.Code != ResponseCode.Ok)
            {
                Console.WriteLine($"Отказ: {response.CodeError}, {response.Error}");
                return true;
            }

            return false;
        }
    }
}
