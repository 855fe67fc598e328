/*
 * Contract for payment operations: creating a payment, cancelling the last operation, refunding
 * and checking a payment by sale token, and waiting on a websocket for a payment result. Logger
 * and RestClient can be replaced; Settings is read-only.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Clients.ZendeNix.Models;
using RestSharp;
using Serilog;

namespace Clients.ZendeNix.Payment
{
    public interface IPaymentClient
    {
        ILogger Logger { get; set; }
        RestClient RestClient { get; set; }
        Settings Settings { get; }

        CancelResponse Cancel();

        CreateResponse Create(decimal cost, List<OrderItem> items);

        ReturnResponse Return(string saleToken);

        CheckPaymentResponse CheckPayment(string saleToken);

        void SubscrubeOnPayCallback
            (string socketServer, 
            string saleToken, 
            Action<OnPayCallbackResponce> callback, 
            ManualResetEvent exitEvent);
    }
}
