using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;

namespace GeServerAgent.Model.Service
{
    /// <summary>The player's token with the server.</summary>
    public class AuthService
    {
        public static AuthService Instance { get; } = new AuthService();

        /// <summary>Whether the server still takes the player's token ("auth/validate").</summary>
        public async Task<bool> ValidateApiToken()
        {
            try
            {
                await ApiClient.Post("auth/validate");
                return true;
            }
            catch (ApiError e) when (e.ErrorCode == ServerErrorCode.ApiToken)
            {
                return false;
            }
        }
    }
}
