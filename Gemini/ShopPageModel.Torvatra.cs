using UniRx;

namespace Gemini
{
    public partial class ShopPageModel
    {
        /// <summary>Whether the platform shop's tab offers a product sold for a limited number of hours; its tab shows a notice then.</summary>
        public ReactiveProperty<bool> hasSaleItemForTORVATRAShop = new ReactiveProperty<bool>();
    }
}
