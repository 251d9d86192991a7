/*
 * Lists the enhancement materials of the attribute chosen by a row of toggles. Each material is
 * shown in a row panel that is reused across refreshes. Initialize subscribes each toggle, and
 * turning one on stores its index and rebuilds the list. UpdateMaterialPanels grows the row pool
 * when needed, hides unused rows, and refreshes each row's texts and button states from the parent
 * dialog's selected counts. Row buttons call the parent's SelectMaterial and UnselectMaterial. The
 * counts and button states shown here only change when UpdateMaterialPanels runs again.
 */
namespace Gemini
{
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Entity.Define;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Gemini;

public class PartyEnhanceMaterialSelectorPanel : MonoBehaviour
{
        [SerializeField]
        private Toggle[]                       materialToggles;

        [SerializeField]
        private PartyEnhanceMaterialPanel      materialPanelPrefab;

        [SerializeField]
        private ScrollRect                     materialPanelScroll;

        [SerializeField]
        private PartyEnhanceUnitDialogPanel    Parent;

        #region Properties
        private List<PartyEnhanceMaterialPanel>                    materialPanels = new List<PartyEnhanceMaterialPanel>();
        /// <summary>
        /// Toggle i selects the i-th attribute in this list, so the toggles must follow this order
        /// and number at most seven, or GetActiveEnhanceItems indexes past the end.
        /// </summary>
        private List<EnhanceItemAttribute>                         enhanceItemAttributes = new List<EnhanceItemAttribute>()
        {
            EnhanceItemAttribute.Red,
            EnhanceItemAttribute.Red2,
            EnhanceItemAttribute.Blue,
            EnhanceItemAttribute.Wood,
            EnhanceItemAttribute.Greed,
            EnhanceItemAttribute.Yellow,
            EnhanceItemAttribute.Violet,
        };

        /// <summary>
        /// Defaults to 0, the first attribute in the list, until a toggle turns on.
        /// </summary>
        public  int       SelectedAttributeIndex                      { get; set; }

        private Gemini.Party.PartyPageModel PartyPageModel                          { get; set; }
        #endregion // Properties

        public void Initialize()
        {
            for(int i = 0; i < materialToggles.Length; ++i)
            {
                // Each closure gets its own copy of the index, because a for loop variable would
                // otherwise be shared and read as materialToggles.Length when a toggle fires.
                var index = i;
                materialToggles[i].OnValueChangedAsObservable()
                .Where(b => b)
                .Subscribe(_ => {
                    SelectedAttributeIndex = index;
                    UpdateMaterialPanels();
                }).AddTo(this);
            }
            // Fills the list once for the default attribute before any toggle changes.
            UpdateMaterialPanels();
        }



        public void UpdateMaterialPanels()
        {
            var items = GetActiveEnhanceItems();
            // The pool only grows. Rows are never destroyed, and surplus rows are hidden below
            // instead.
            if (items.Count > materialPanels.Count)
            {
                var additionalCount = items.Count - materialPanels.Count;
                for(int i=0; i<additionalCount; ++i)
                {
                    var additionalObject = Instantiate(materialPanelPrefab, materialPanelScroll.content);
                    // The handlers read additionalObject.itemEntity when clicked, not now, so they
                    // follow whatever item the row later shows.
                    additionalObject.plusButton.OnClick(_ =>
                    {
                        Parent.SelectMaterial(additionalObject.itemEntity, false);
                    });
                    additionalObject.minusButton.OnClick(_ =>
                    {
                        Parent.UnselectMaterial(additionalObject.itemEntity, false);
                    });
                    additionalObject.maxButton.OnClick(_ =>
                    {
                        Parent.SelectMaterial(additionalObject.itemEntity, true);
                    });
                    additionalObject.minButton.OnClick(_ =>
                    {
                        Parent.UnselectMaterial(additionalObject.itemEntity, true);
                    });
                    // While plus is held, repeats stop once the selected count reaches the owned
                    // quantity or IsMaxLevel reports the base unit can gain no more from the
                    // current selection.
                    additionalObject.plusButton.OnContinueCountClick(_ =>
                    {
                        if(Parent.GetSelectedMaterialCount(additionalObject.itemEntity.Id) >= additionalObject.itemEntity.Quantity ||
                            EnhanceUnitService.Instance.IsMaxLevel((UnitEntity)Parent.BaseEntity, Parent.SelectedEntityList.ToList(), Parent.SelectedMaterialList))
                            {
                                return;
                            }

                        Parent.SelectMaterial(additionalObject.itemEntity, false);
                    });
                    additionalObject.minusButton.OnContinueCountClick(_ =>
                    {
                        // While minus is held, repeats stop once nothing of this item is selected.
                        if(Parent.GetSelectedMaterialCount(additionalObject.itemEntity.Id) <= 0)
                        {
                            return;
                        }

                        Parent.UnselectMaterial(additionalObject.itemEntity, false);
                    });
                    materialPanels.Add(additionalObject);
                    // 奥行きの調整
                    var localPosition = additionalObject.transform.localPosition;
                    // Local depth is forced to 0 so the new row lies in the content's plane,
                    // whatever z it got from instantiation.
                    localPosition.z = 0;
                    additionalObject.transform.localPosition = localPosition;
                }
            }

            for(int i=0; i<materialPanels.Count; ++i)
            {
                // For example, with five pooled rows and three items, rows 0 to 2 are shown and
                // rows 3 and 4 are hidden.
                materialPanels[i].gameObject.SetActive(i < items.Count);
            }

            for(int i=0; i<items.Count; ++i)
            {
                var itemEntity             = items[i];
                var currentMaterialsPanels = materialPanels[i];

                var selectedCount          = Parent.GetSelectedMaterialCount(itemEntity.Id);

                currentMaterialsPanels.itemEntity = itemEntity;
                currentMaterialsPanels.nameText.text = itemEntity.Name;
                currentMaterialsPanels.selectedCountText.text = selectedCount.ToString();
                currentMaterialsPanels.countText.text = itemEntity.Quantity.ToString();
                // Plus is enabled only while the selected count is under the owned quantity, the
                // base is not at max level, and the count is below 9999. With quantity 5 and 5
                // selected, it is disabled. Max follows plus exactly.
                currentMaterialsPanels.plusButton.interactable = selectedCount < itemEntity.Quantity && !EnhanceUnitService.Instance.IsMaxLevel((UnitEntity)Parent.BaseEntity, Parent.SelectedEntityList.ToList(), Parent.SelectedMaterialList) && selectedCount < 9999;
                currentMaterialsPanels.maxButton.interactable = currentMaterialsPanels.plusButton.interactable;
                currentMaterialsPanels.minusButton.interactable = selectedCount > 0;
                // Min is enabled only from two selected upward. A single selected item can be
                // removed only with minus.
                currentMaterialsPanels.minButton.interactable = selectedCount > 1;
                currentMaterialsPanels.itemIcon.Refresh(itemEntity);
            }
        }

        public List<EnhanceItemEntity> GetActiveEnhanceItems()
        {
            var attribute = this.enhanceItemAttributes[this.SelectedAttributeIndex];
            // Items are sorted by ascending ExpValue, and row index i shows item i of this order.
            return GeServerAgent.ServerProvider.Model.EnhanceUnit.GetEnhanceItems(attribute).OrderBy(item => item.ExpValue).ToList();
        }

    }
}
