using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent.Core.ApiTask;

namespace GeServerAgent.Model.Service
{
    /// <summary>The popups shown at login.</summary>
    public class LoginPopupService
    {
        public static LoginPopupService Instance { get; } = new LoginPopupService();

        /// <summary>Tells the server which popups the player asked not to see again ("login_popup/hide").</summary>
        public async Task UpdateVisble(List<long> hiddenPopupImageIds)
        {
            await ApiClient.Post("login_popup/hide", new Dictionary<string, string> { ["popup_image_ids"] = string.Join(";", hiddenPopupImageIds) });
        }
    }
}
