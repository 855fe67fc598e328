/*
 * Tests PaymentClient against the in-process stub server shared through ServerFixture. Each test
 * creates its own point of sale, so operations left by other tests cannot interfere; cancellation
 * depends on this, because the stub cancels the last operation of a pos key. One test follows a
 * payment from creation through the buyer's payment, the websocket callback, a status check and
 * two returns. The others cover cancellation and the refusals for an unknown pos key and a wrong
 * api key.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Clients.ZendeNix.Enums;
using Clients.ZendeNix.Models;
using Clients.ZendeNix.Payment;
using Xunit;

namespace Clients.ZendeNix.Tests
{
    [Collection(nameof(ServerFixture))]
    public class PaymentClientTests
    {
        private readonly ServerFixture _fixture;

        /// <summary>
        /// The basket totals 2 × 150 + 1 × 120 = 420, the amount every test passes to Create.
        /// </summary>
        private readonly List<OrderItem> _basket = new List<OrderItem>
        {
            new OrderItem { Title = "Кофе", Amount = 2, Price = 150 },
            new OrderItem { Title = "Круассан", Amount = 1, Price = 120 }
        };

        public PaymentClientTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task PaidPaymentIsCalledBackCheckedAndReturnedOnce()
        {
            var client = new PaymentClient(_fixture.Logger, _fixture.Settings(_fixture.CreatePosKey()));

            var payment = client.Create(420, _basket);

            Assert.Equal(ResponseCode.Ok, payment.Code);
            Assert.NotEmpty(payment.QrKey);
            Assert.NotEmpty(payment.SaleToken);
            // Before the buyer pays, the stub reports status 0 as long as the operation's lifetime
            // has not run out.
            Assert.Equal(0, client.CheckPayment(payment.SaleToken).Status);

            OnPayCallbackResponce callback = null;
            var exitEvent = new ManualResetEvent(false);
            // The subscription runs on its own task so the buyer's payment can be posted
            // meanwhile. The stub answers the socket only once the operation's Finished source
            // completes.
            var subscription = Task.Run(() => client.SubscrubeOnPayCallback(payment.DataSocket.WebWocketServer, payment.SaleToken, response => callback = response, exitEvent));
            using (var buyer = new HttpClient())
            {
                await buyer.PostAsync(new Uri(_fixture.Server, "pay/" + payment.QrKey), null);
            }

            // This waits at most five seconds; exitEvent is set whichever task finishes first.
            var finished = await Task.WhenAny(subscription, Task.Delay(TimeSpan.FromSeconds(5))) == subscription;
            exitEvent.Set();

            Assert.True(finished);
            Assert.True(callback.Result);
            Assert.Equal(420, callback.DataPay.TotalCost);

            // An unknown sale token finds no operation on the stub, which closes the socket
            // without sending a message. The subscription must therefore still end within five
            // seconds.
            var closedWithoutMessage = Task.Run(() => client.SubscrubeOnPayCallback(payment.DataSocket.WebWocketServer, "unknown-sale-token", response => { }, new ManualResetEvent(false)));

            Assert.Same(closedWithoutMessage, await Task.WhenAny(closedWithoutMessage, Task.Delay(TimeSpan.FromSeconds(5))));

            var check = client.CheckPayment(payment.SaleToken);

            Assert.Equal(1, check.Status);
            Assert.True(check.Result);
            Assert.Equal(420, check.DataPay.TotalCost);
            // The first return is accepted because the paid operation has DataPay. The second
            // finds status 2 and is refused with OperationInReturnStatus.
            Assert.Equal(ResponseCode.Ok, client.Return(payment.SaleToken).Code);
            Assert.Equal(ResponseCodeError.OperationInReturnStatus, client.Return(payment.SaleToken).CodeError);
        }

        [Fact]
        public void CancelEndsLastOperationOnce()
        {
            var client = new PaymentClient(_fixture.Logger, _fixture.Settings(_fixture.CreatePosKey()));
            var payment = client.Create(420, _basket);

            // The stub cancels the last operation of this pos key and sets status -2. The second
            // Cancel finds that status no longer 0 and answers OperationNotFound.
            Assert.Equal(ResponseCode.Ok, client.Cancel().Code);
            Assert.Equal(-2, client.CheckPayment(payment.SaleToken).Status);
            Assert.Equal(ResponseCodeError.OperationNotFound, client.Cancel().CodeError);
        }

        [Fact]
        public void CreateIsRefusedForUnknownPosKeyAndWrongApiKey()
        {
            var unknownPos = new PaymentClient(_fixture.Logger, _fixture.Settings("unknown-pos-key"));

            Assert.Equal(ResponseCodeError.NotFoundPos, unknownPos.Create(420, _basket).CodeError);

            var settings = _fixture.Settings(_fixture.CreatePosKey());
            // With a wrong api key the stub's endpoint filter refuses the request before any
            // handler runs, so InvalidKey comes back even though the pos key is valid.
            settings.ApiKey = "wrong-api-key";
            var wrongKey = new PaymentClient(_fixture.Logger, settings);

            Assert.Equal(ResponseCodeError.InvalidKey, wrongKey.Create(420, _basket).CodeError);
        }
    }
}
