namespace GeServerAgent.Core.Exception
{
    /// <summary>A request that did not reach the server or got no answer.</summary>
    public class ClientNetworkException : System.Exception
    {
        public ClientNetworkException(string message) : base(message)
        {
        }
    }
}
