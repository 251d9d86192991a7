namespace Gemini.Library.WebGL
{
    /// <summary>
    /// The error codes the page around a WebGL build sends to GeJsInterface.FailureStartPayment
    /// when a payment does not go through.
    /// </summary>
    public enum DealResult
    {
        /// <summary>The page failed in a way it did not expect.</summary>
        UnexpectedError = 1,
        /// <summary>The payment itself was refused.</summary>
        PaymentFailure = 2,
    }
}
