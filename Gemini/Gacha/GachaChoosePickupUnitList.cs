/*
 * Builds one grid panel of unit icons from a unit list and forwards each icon's click as the unit
 * entity through OnClickUnit. LoadChoosePickupUnitList first destroys the panels from the previous
 * load, then calls LoadIconImage to create and register the grid. Finally it sets each grid's
 * width to the width read from the first cached panel. Both lists are rebuilt on every load.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace Gemini.Gacha
{
    public class GachaChoosePickupUnitList : ListBase
    {
        [SerializeField] private GachaLineupRarityScrollPanel gachaLineupRarityScrollPrefab;
        [SerializeField] private GachaLineupImageGridLayoutPanel gachaChoosePickupUnitImageGridLayoutPrefab;
        private List<GachaLineupImageGridLayoutPanel> gachaLineupImageDataList;
        /// <summary>
        /// Holds the panels this list created, so the next load can destroy them; its first entry
        /// also supplies the width used for resizing.
        /// </summary>
        private List<IconBase> cacheIconBase = new List<IconBase>();
        public override string DefaultEmptyText => string.Empty;

        protected override BodyType UseBodyType => BodyType.VericalLayoutGroup;

        public Action<UnitEntity> OnClickUnit { get; set; }

        /// <summary>
        /// ユニット一覧を利用して、一覧内のユニットアイコンを全てロードする。
        /// </summary>
        public async Task LoadChoosePickupUnitList(List<UnitEntity> UnitList)
        {
            // Icons from an earlier load are destroyed before rebuilding, so calling this again
            // does not leave duplicate panels.
            this.Clear();
            foreach (var icon in cacheIconBase)
            {
                if (icon?.gameObject != null)
                {
                    UnityEngine.Object.Destroy(icon.gameObject);
                }
            }
            cacheIconBase.Clear();

            gachaLineupImageDataList = new List<GachaLineupImageGridLayoutPanel>();
            // LoadIconImage always adds exactly one panel to the cache, so the index-zero read
            // below finds an entry even when UnitList is empty.
            LoadIconImage(UnitList);

            // 大きさの調整開始
            float? IconPanelWidth = cacheIconBase[0].GetComponent<RectTransform>()?.sizeDelta.x;
            // With no width available, the grids keep the placeholder width set in LoadIconImage.
            if (!IconPanelWidth.HasValue)
            {
                // 取得できない場合早期リターン
                return;
            }

            // ガチャレアリティのスクロールを画面端に合わせるために大きさの調整
            foreach (var gachaLineup in gachaLineupImageDataList)
            {
                var rectTransform = gachaLineup.transform as RectTransform;
                if (rectTransform == null) continue;
                rectTransform.sizeDelta = new Vector2(IconPanelWidth.Value, rectTransform.sizeDelta.y);
            }
        }

        private void LoadIconImage(List<UnitEntity> UnitList)
        {

            var gachaLineupImageData = Instantiate(gachaChoosePickupUnitImageGridLayoutPrefab);
            gachaLineupImageDataList.Add(gachaLineupImageData);

            // パネルリストに追加
            _listBody.Add("", gachaLineupImageData);
            // Cached here as well as added to the body, so the next call to
            // LoadChoosePickupUnitList can destroy it.
            cacheIconBase.Add(gachaLineupImageData);

            foreach (var UnitData in UnitList)
            {
                // Each icon passes its own unit entity on click, and the icon argument is ignored.
                gachaLineupImageData.LoadUnitImage((long)UnitData.UnitId).OnClick=(unitEntity, icon) =>
                {
                    this.OnClickUnit?.Invoke(unitEntity);
                }
                ;
            }
            var rectTransform = gachaLineupImageData.transform as RectTransform;
            // The width starts at 600 and is later replaced by the panel's own width.
            rectTransform.sizeDelta = new Vector2(600, 0);
        }

    }
}
