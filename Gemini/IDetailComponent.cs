/*
 * LoadAsync fills a detail component from its dialog args; visibility and editability are switched
 * separately.
 */
using System.Threading.Tasks;

namespace Gemini
{
    /// <summary>
    /// 詳細画面に並ぶコンポーネント
    /// </summary>
    public interface IDetailComponent
    {
        Task LoadAsync(DetailDialogArgs args);

        void SetVisible(bool visible);

        void SetEditable(bool editable);
    }
}
