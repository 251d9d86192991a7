/*
 * Fills one cell of a recipe material list. Initialize stores the material, asks ItemService for
 * the free quantity, replaces any child icon, and sets the name and the possession text.
 * RefreshCreation or RefreshDisassembly then takes a craft count and fills in the quantity texts.
 * Initialize has to run first, because both refresh methods read RecipeMaterial and itemCount.
 * When there is no recipe and the item has never been gained, the cell shows a masked placeholder
 * and cannot be tapped.
 */
using System;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Recipe;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// ガーディアンの強化・作成・分解のレシピ素材一覧にあるアイコン
    /// </summary>
    public class MaterialCreationIcon : IconBase
    {
        [SerializeField]
        RectTransform iconArea;

        [SerializeField]
        Text materialName;

        [SerializeField]
        Text headerText;

        [SerializeField]
        Text requiredQuantityText;

        [SerializeField]
        Text possessionQuantityText;

        [SerializeField]
        Text separationText;

        [SerializeField]
        Text insufficientText;
        
        [SerializeField]
        Image _notEnoughMask;

        public RecipeEntity.Material RecipeMaterial { get; private set; }

        /// <summary>
        /// Possession text built in Initialize. It is "0" for the masked placeholder, while
        /// quantity still holds the free count, so RefreshCreation compares against that count but
        /// displays zero.
        /// </summary>
        private String itemCount;

        private int quantity;

        private int PossessionQuantity
        {
            get { return this.RecipeMaterial.item.Quantity; }
        }

        public void Initialize(RecipeEntity.Material material, bool hasRecipe)
        {
            RecipeMaterial = material;
            // The shown and compared count is the free quantity for this item and plus value, not
            // the raw total in PossessionQuantity.
            quantity = ItemService.Instance.GetFreeQuantity(material.item.ItemType, material.item.Id,
                material.accessoryPlusValue);

            // 子をすべて削除
            foreach (Transform child in this.iconArea.transform)
            {
                // Any icon from an earlier Initialize is cleared, so reusing this cell never
                // stacks icons.
                Destroy(child.gameObject);
            }

            // レシピが存在しないかつアイテムを未取得の場合
            if (!hasRecipe && !material.item.IsGained())
            {
                // The placeholder icon and the ？？？ name keep the material hidden until it has been
                // gained or a recipe exists.
                SimpleRecipeIconFactory.InstantiateUnknownRecipeItemIcon(this.iconArea, material.item);
                materialName.text = "？？？";
                itemCount = "0";
                IconButton.interactable = false;
                return;
            }

            // アイコン追加
            var icon = SimpleRecipeIconFactory.InstantiateRecipeItemIcon(this.iconArea, material.item);
            icon.SetLimitedDate(material.item.StartAt, material.item.EndAt);

            var name = material.item.Name;

            // 武器・防具の場合
            if (material.hasEquipmentPlusValue())
            {
                var maxPlusValue = AccessoryService.Instance.GetAccessoryMaxPlusValue(material.item.Id);
                // The plus value leads the name, so plus value 3 gives "(+3)" followed by the
                // name, and those characters count toward the length check below.
                name = String.Format("(+{0}){1}", material.accessoryPlusValue, name);
                // A plus value at or above the accessory's maximum counts as max; a lower value
                // gets the alternate outline colour.
                icon.SetPulsValue(material.accessoryPlusValue, material.accessoryPlusValue >= maxPlusValue);
            }

            // アイテムの名前が長い場合
            if ( 10 < name.Count())
            {
                // Names of 10 characters or fewer keep the current size. 11 or 12 characters give
                // 13, 13 characters give 12, and 14 or more give 11, so a 15-character name drops
                // to 11.
                materialName.fontSize = (13 <= name.Count()) ?
                    (14 <= name.Count()) ? (11) : (12) :
                        13;
            }

            // 素材名を設定
            materialName.text = name;

            itemCount = quantity.ToString();
        }

        /// <summary>
        /// レシピの素材一覧を更新する
        /// </summary>
        public bool RefreshCreation(int itemQuantity)
        {
            // Needed amount scales with the craft count, for example 3 per craft times 4 crafts
            // gives 12.
            var convertedRequiredQuantity = RecipeMaterial.requiredQuantity * itemQuantity;
            var countStrLength = itemCount.Count();
            // This gives the digit count minus one, so 12 gives 1. It is passed on as a length.
            var requireStrLength = (int)Math.Log10(convertedRequiredQuantity);
            // Both numbers use the smaller of their two sizes so they match. For example,
            // possession "12345678" has length 8 and gets 17, and required 12 passes 1 and gets
            // 20, so both use 17.
            var minStrLength = Math.Min(GetMaterialQuantityFontSize(countStrLength),
                GetMaterialQuantityFontSize(requireStrLength));
            possessionQuantityText.fontSize = minStrLength;
            requiredQuantityText.fontSize = minStrLength;
            
            // 所持数
            possessionQuantityText.text = itemCount;

            // 必要数
            requiredQuantityText.text = String.Format("{0}", convertedRequiredQuantity);

            // 素材が足りているかどうか
            var notEnough = quantity < convertedRequiredQuantity;
            // This is set on every refresh, so a later call with a smaller craft count hides the
            // message again.
            insufficientText.gameObject.SetActive(notEnough);

            if (notEnough)
            {
                // For example, 12 needed with 5 free gives 7, shown as あと7個必要です.
                var insufficient = convertedRequiredQuantity - quantity;
                insufficientText.text = String.Format("あと{0}個必要です", insufficient);
                _notEnoughMask.enabled = true;
            }
            else
            {
                _notEnoughMask.enabled = false;
            }

            // True means the free quantity is below the total needed for this craft count.
            return notEnough;
        }

        /// <summary>
        /// レシピの素材一覧を更新する
        /// </summary>
        public void RefreshDisassembly(int itemQuantity)
        {
            // 入手個数
            headerText.text = "入手個数";
            // In disassembly the same product is the amount obtained. It goes in the possession
            // text, while the separator, required and shortage texts are hidden.
            var convertedRequiredQuantity = RecipeMaterial.requiredQuantity * itemQuantity;
            var requireStrLength = (int)Math.Log10(convertedRequiredQuantity);
            // The minimum includes the current possession font size, so repeated calls can only
            // shrink the text and never enlarge it.
            var minStrLength = Math.Min(GetMaterialQuantityFontSize(requireStrLength),
                possessionQuantityText.fontSize);

            requiredQuantityText.fontSize = minStrLength;
            possessionQuantityText.fontSize = minStrLength;
            possessionQuantityText.text = String.Format("{0}", convertedRequiredQuantity);

            separationText.gameObject.SetActive(false);
            requiredQuantityText.gameObject.SetActive(false);
            insufficientText.gameObject.SetActive(false);
        }

        /// <summary>
        /// Strings up to 6 long use 20, lengths 7 use 18, and 8 or more use 17.
        /// </summary>
        int GetMaterialQuantityFontSize(int strLength)
        {
            return (strLength > 6) ? (strLength >= 8) ? (17) : (18) : (20);
        }

        protected override void OnSelect()
        {
            return;
        }

        protected override void OnUnselect()
        {
            return;
        }
    }
}
