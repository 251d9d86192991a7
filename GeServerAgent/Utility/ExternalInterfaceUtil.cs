using System;
using System.Threading.Tasks;

namespace GeServerAgent.Utility
{
    /// <summary>
    /// What the library asks of the page or app around the game. The game hands in how the
    /// player's token is had (ExternalInterfaceInjector).
    /// </summary>
    public static class ExternalInterfaceUtil
    {
        public static Func<Task<string>> LoadPlayerTokenImpl { get; set; }

        public static Task<string> LoadPlayerToken()
        {
            if (LoadPlayerTokenImpl == null)
            {
                throw new InvalidOperationException("ExternalInterfaceUtil.LoadPlayerTokenImpl is not set");
            }
            return LoadPlayerTokenImpl();
        }
    }
}
