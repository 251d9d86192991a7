/*
 * Construction-list dialog. Bind listens for ShowDialog requests whose args are
 * HeadQuarterConstructionListLayerArgs, rebuilds the scroll content with one
 * HeadQuarterConstructionListItem per new construction, then shows the layer. Each item's state
 * comes from IsConstructable. Clicking an item opens the facility info dialog in Construction mode
 * for the place from the args.
 */
using System;
using System.Linq;
using GeServerAgent.Model.Entity.ViewModel.HeadQuarter;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Gemini
{
    public class HeadQuarterConstructionListLayer : DefaultBinder
    {
        #region SerializeField属性

        [SerializeField]
        private ScrollRect scroll;

        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private HeadQuarterConstructionListItem itemPrefab;

        [SerializeField]
        private GameObject headQuarterConstructionListPanel;

        [SerializeField]
        private Text emptyText;

        #endregion
        
        #region UiSceneLayerAbstract

        public override void Bind(SceneModel model)
        {
            var layer = GetComponent<ViewLayer>();

            // Other dialog requests are filtered out by args type. The subscription is disposed
            // with Disposables.
            model.View.OnShowDialog
                .Where(a => a.args is HeadQuarterConstructionListLayerArgs)
                .Select(a => (HeadQuarterConstructionListLayerArgs)a.args)
                .Subscribe(args =>
                {
                    SetConstructionList(model, args.place);
                    layer.Show();
                })
                .AddTo(Disposables);
            
            closeButton.OnClick(_ => layer.Hide());
        }

        #endregion  

        #region メソッド

        /// <summary>
        /// On wide screens the panel is scaled by SCALE_FOR_WIDE_SCREEN, once, at Start.
        /// </summary>
        private void Start()
        {
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                headQuarterConstructionListPanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }
        }

        /// <summary>
        /// Unity's Destroy takes effect at the end of the frame, so old rows are removed even
        /// though new ones are instantiated into the same content right after.
        /// </summary>
        public void Clear()
        {
            foreach (Transform child in scroll.content)
            {
                Destroy(child.gameObject);
            }
        }

        public void SetConstructionList(SceneModel model, HeadQuarterPlace place)
        {
            Clear();

            // Reads the server-agent headquarter directly; the model argument is only passed on to
            // the items and the dialog.
            var headQuarter = GeServerAgent.ServerProvider.Model.HeadQuarter;
            var constructions = headQuarter.FindNewConstructions();
            // With zero new constructions, the empty text is shown and no rows are added.
            emptyText.gameObject.SetActive(constructions.Count <= 0);
            foreach (var construction in constructions)
            {
                var condition = IsConstructable(headQuarter, construction);
                var isConstractable = condition == HeadQuarterConstructionListItem.ConstructConditionType.Possible;
                var facility = headQuarter.FindFacility(construction.FacilityId);
                var item = Instantiate(itemPrefab, scroll.content);
                item.Initialize(model, facility, condition);
                
                // The handler captures this iteration's facility and construction, along with the
                // constructable flag computed when the list was built.
                item.button.OnClick(_ =>
                {
                    var info = new HeadQuarterFacilityInfoLayerArgs.HeadQuarterConstructionInfo(facility, construction, isConstractable);
                    model.View.ShowDialog(new HeadQuarterFacilityInfoLayerArgs(place, null, HeadQuarterFacilityInfoLayerArgs.InfoType.Construction, info));
                });
            }
        }
        
        /// <summary>
        /// Checks level and quest, the remaining construct count and the required facilities first;
        /// failing any of them gives ConditionNotFit. Only when all three pass do the materials
        /// decide between Possible and MaterialNotEnouph.
        /// </summary>
        private HeadQuarterConstructionListItem.ConstructConditionType IsConstructable(HeadQuarterService hq, HeadQuarterConstructionEntity entity)
        {
            if (hq.IsLevelAndQuestEnouph(entity)
                && hq.IsAffordConstructCount(entity.FacilityId)
                && hq.IsFacilityEnough(entity))
            {
                return hq.IsMaterialEnough(entity) ? HeadQuarterConstructionListItem.ConstructConditionType.Possible : HeadQuarterConstructionListItem.ConstructConditionType.MaterialNotEnouph;
            }

            return HeadQuarterConstructionListItem.ConstructConditionType.ConditionNotFit;
        }

        #endregion

    }
}
