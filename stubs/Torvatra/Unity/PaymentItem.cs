// Stand-in for the platform SDK's item of a payment. Part of the plain sign-in/billing stand-in.
namespace TORVATRA.Unity
{
	public class PaymentItem
	{
		public string itemId { get; set; }
		public string itemName { get; set; }
		public int unitPrice { get; set; }
		public int quantity { get; set; }
		public string imageUrl { get; set; }
		public string description { get; set; }
	}
}
