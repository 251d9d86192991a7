using System;
using System.Threading.Tasks;
using TORVATRA.Unity;
using UniRx;
using Xunit;

namespace Gemini.Tests
{
    public class OutsideLibTests
    {
        static T Await<T>(IObservable<T> source)
        {
            var done = new TaskCompletionSource<T>();
            source.Subscribe(x => done.TrySetResult(x), e => done.TrySetException(e));
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(10)), "no answer from the platform");
            return done.Task.Result;
        }

        [Fact]
        public void SignedInUserCanOrderButThePaymentStaysUnpaid()
        {
            SdkPlugin.Initialize();
            var me = Await(RestApiHelper.Request.GetMyProfile()).GetFirstEntry();
            Assert.False(string.IsNullOrEmpty(me.id));

            var order = new Payment { callbackUrl = "http://127.0.0.1/oauth/payment/handler", message = "gems" };
            order.paymentItems.Add(new PaymentItem { itemId = "1", itemName = "gem", unitPrice = 120, quantity = 1 });
            var posted = Await(RestApiHelper.Request.PostPayment(order)).GetFirstEntry();
            Assert.Equal(PaymentStatus.Ordered, posted.status);

            var page = Await(SdkPlugin.OpenPaymentViewAsObservable(posted));
            Assert.NotEqual(WebViewEventKind.Succeeded, page.kind);
            var fetched = Await(RestApiHelper.Batch.GetPayment(me.id, posted.paymentId)).GetFirstEntry();
            Assert.Equal(PaymentStatus.Ordered, fetched.status);
            Assert.Throws<ArgumentNullException>(() => SdkPlugin.OpenPaymentViewAsObservable(new Payment()));
        }
    }
}
