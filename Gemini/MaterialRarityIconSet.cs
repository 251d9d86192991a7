/*
 * Builds material icons from a prefab and dresses them by rarity. MakeIcon instantiates the prefab
 * under a parent, fills it through the matching SetIcon overload, and can rescale it. SetIcon sets
 * the back and frame sprites from the rarity and sets the count text. It then sets the material
 * sprite, either taking a sprite the caller passes or loading one for an item entity.
 */
using Gemini.Config;
using GeServerAgent.Model.Entity.ViewModel.Item;
using UnityEngine;

namespace Gemini
{
    [CreateAssetMenu(menuName = "Gemini/MaterialRarityIconSet")]
    public class MaterialRarityIconSet : ScriptableObject
    {
        [SerializeField]
        private MaterialRarityIcon MaterialRarityIconPrefab;

        public MaterialRarityIcon MakeIcon(Transform parent, Sprite material, GeServerAgent.Model.Entity.Define.Rarity rarity, int number = -1, float size = 0)
        {
            var icon = GameObject.Instantiate(MaterialRarityIconPrefab, parent);
            SetIcon(icon, material, rarity, number);
            // size is a target width. The scale is size divided by the prefab's rect width, so 80
            // over a 160-wide prefab gives 0.5. Zero or less keeps the prefab's scale.
            if (size > 0)
            {
                // The width is read from the prefab template rather than the new copy, so it is
                // the unscaled width.
                var prefabSize = MaterialRarityIconPrefab.GetComponent<RectTransform>().rect.width;
                icon.GetComponent<RectTransform>().SetLocalScale(size / prefabSize);
            }
            return icon;
        }
        public MaterialRarityIcon MakeIcon(Transform parent, BaseItemEntity entity, int number = -1, float size = 0)
        {
            var icon = GameObject.Instantiate(MaterialRarityIconPrefab, parent);
            SetIcon(icon, entity, number);
            if (size > 0)
            {
                var prefabSize = MaterialRarityIconPrefab.GetComponent<RectTransform>().rect.width;
                icon.GetComponent<RectTransform>().SetLocalScale(size / prefabSize);
            }
            return icon;
        }

        public void SetIcon(MaterialRarityIcon icon, Sprite material, GeServerAgent.Model.Entity.Define.Rarity rarity, int number = -1)
        {
            icon.backImage.sprite = ItemUtil.GetBack(rarity);
            // The back image is hidden when the rarity has no back sprite.
            icon.backImage.gameObject.SetActive(icon.backImage.sprite != null);
            icon.frameImage.sprite = ItemUtil.GetFrame(rarity);
            // A negative count, the default -1, hides the count text, while zero still shows "×0".
            if (number >= 0)
            {
                icon.numberText.text = string.Format("×{0}", number);
            }
            else
            {
                icon.numberText.gameObject.SetActive(false);
            }
            icon.materialIcon.sprite = material;
        }
        public void SetIcon(MaterialRarityIcon icon, BaseItemEntity entity, int number = -1)
        {
            // Same steps as the sprite overload, but the rarity is read from the entity.
            icon.backImage.sprite = ItemUtil.GetBack(entity.Rarity);
            icon.backImage.gameObject.SetActive(icon.backImage.sprite != null);
            icon.frameImage.sprite = ItemUtil.GetFrame(entity.Rarity);
            if (number >= 0)
            {
                icon.numberText.text = string.Format("×{0}", number);
            }
            else
            {
                icon.numberText.gameObject.SetActive(false);
            }
            // The material sprite is loaded for the entity by ItemUtil instead of being passed in.
            ItemUtil.LoadItemImage(icon.materialIcon, entity);
        }
    }
}
