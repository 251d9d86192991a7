/*
 * Preloads nothing for the shop page: PagePreload returns a task that has already completed.
 */
using System.Threading.Tasks;

namespace Gemini
{
    /// <summary>
    /// ショップの商品は ShopMainPanel が配置時に読み込むので、ここで先読みするものはない。
    /// </summary>
    public class ShopPagePreloader : PagePreloaderBase<ShopPageModel>
    {
        protected override Task PagePreload()
        {
            return Task.CompletedTask;
        }
    }
}
