namespace GeServerAgent.Core.Exception
{
    /// <summary>A request the server answered with an HTTP error; ResponseText is its body.</summary>
    public class ServerNetworkException : System.Exception
    {
        public string ResponseText { get; }

        public ServerNetworkException(string message, string responseText) : base(message)
        {
            ResponseText = responseText;
        }
    }
}
