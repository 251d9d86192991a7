// Stand-in for the platform SDK's obsolete payment request. A payment posted here stays unpaid.
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;

namespace TORVATRA.Unity.Api
{
	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public class TorvatraPayment
	{
		public string AppId { get; set; }
		public string PaymentId { get; set; }
		public PaymentStatus Status { get; set; }
		public string CallbackUrl { get; set; }
		public string FinishPageUrl { get; set; }
		public string Message { get; set; }
		public DateTime OrderedTime { get; set; }
		public DateTime ExecutedTime { get; set; }
		public List<TorvatraPaymentItem> PaymentItems { get; set; } = new List<TorvatraPaymentItem>();

		public Payment Compat()
		{
			return new Payment
			{
				callbackUrl = CallbackUrl,
				finishPageUrl = FinishPageUrl,
				message = Message,
				paymentItems = PaymentItems.Select(x => new PaymentItem
				{
					itemId = x.ItemId,
					itemName = x.ItemName,
					unitPrice = x.UnitPrice,
					quantity = x.Quantity,
					imageUrl = x.ImageUrl,
					description = x.Description,
				}).ToList(),
			};
		}
	}

	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public class TorvatraPaymentItem
	{
		public string ItemId { get; set; }
		public string ItemName { get; set; }
		public int UnitPrice { get; set; }
		public int Quantity { get; set; }
		public string ImageUrl { get; set; }
		public string Description { get; set; }
	}

	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public class TorvatraPaymentRequest : TorvatraRequest<TorvatraPaymentResponse>
	{
		public string Guid { get; set; }
		public string Selector { get; set; }
		public string AppId { get; set; }
		public string PaymentId { get; set; }
		/// <summary>
		/// The payment to post.
		/// </summary>
		public TorvatraPayment Payment { get; set; }

		public TorvatraPaymentRequest(TorvatraApi api) : base(api)
		{
		}

		protected override void BuildEndpoint(UriBuilder uri)
		{
			NetUtility.AppendEncodedPath(uri, "payment");
			NetUtility.AppendEncodedPath(uri, Guid);
			NetUtility.AppendEncodedPath(uri, Selector);
			NetUtility.AppendEncodedPath(uri, AppId);
			if (PaymentId != null) { NetUtility.AppendEncodedPath(uri, PaymentId); }
		}

		protected override string GetJson()
		{
			return Payment != null ? JsonMapper.ToJson(Payment.Compat()) : null;
		}

		protected override TorvatraPaymentResponse GetTorvatraResponse(RawResult response)
		{
			return new TorvatraPaymentResponse(this, response);
		}
	}

	[Obsolete("use TORVATRA.Unity.RestApiHelper instead.")]
	public class TorvatraPaymentResponse : TorvatraResponse
	{
		public List<TorvatraPayment> Payments { get; private set; } = new List<TorvatraPayment>();

		public TorvatraPaymentResponse(TorvatraPaymentRequest request, RawResult response) : base(request, response)
		{
		}

		protected override void LoadJson(RawResult response)
		{
			Payments = Entries(Parse(response)).Select(x => new TorvatraPayment
			{
				AppId = Str(x, "appId"),
				PaymentId = Str(x, "paymentId"),
				Status = (PaymentStatus)Int(x, "status"),
				CallbackUrl = Str(x, "callbackUrl"),
				FinishPageUrl = Str(x, "finishPageUrl"),
				Message = Str(x, "message"),
				OrderedTime = Time(x, "orderedTime"),
				ExecutedTime = Time(x, "executedTime"),
				PaymentItems = Entries(x, "paymentItems").Select(i => new TorvatraPaymentItem
				{
					ItemId = Str(i, "itemId"),
					ItemName = Str(i, "itemName"),
					UnitPrice = Int(i, "unitPrice"),
					Quantity = Int(i, "quantity"),
					ImageUrl = Str(i, "imageUrl"),
					Description = Str(i, "description"),
				}).ToList(),
			}).ToList();
		}
	}
}
