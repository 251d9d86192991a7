// Stand-in for the platform SDK's payment (a purchase offered to the user). Part of the plain
// sign-in/billing stand-in: a payment is never paid here.
using System;
using System.Collections.Generic;

namespace TORVATRA.Unity
{
	public enum PaymentStatus
	{
		Ordered = 1,
		Paid = 2,
		Cancelled = 3,
		Expired = 4,
	}

	public class Payment
	{
		public string paymentId { get; set; }
		public string appId { get; set; }
		public PaymentStatus status { get; set; }
		public string callbackUrl { get; set; }
		public string finishPageUrl { get; set; }
		/// <summary>
		/// The page where the user pays; set by the platform when the payment is posted.
		/// </summary>
		public string transactionUrl { get; set; }
		public string message { get; set; }
		public DateTime orderedTime { get; set; }
		public DateTime executedTime { get; set; }
		public List<PaymentItem> paymentItems { get; set; } = new List<PaymentItem>();
	}
}
