/*
 * Builds the gacha lineup as a vertical list. For each rate group it adds a rarity header panel
 * and a grid panel, then fills the grid with unit and item icons. LoadLineupList tears down the
 * previous contents and starts loading without awaiting it, so its returned task completes before
 * the icons exist. Loading yields one frame every five icons, and unit clicks are forwarded
 * through OnClickUnit.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using UniRx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;


namespace Gemini.Gacha
{
    public class GachaLineupList : ListBase
    {
        [SerializeField] private GachaLineupRarityScrollPanel gachaLineupRarityScrollPrefab;         // レアリティスクロールパネルプレファブ
        [SerializeField] private GachaLineupImageGridLayoutPanel gachaLineupImageGridLayoutPrefab;   // ラインナップ画像グリッドレイアウトパネルプレファブ
        
        /// <summary>
        /// Tracks every panel created by the last load so the next load can destroy them.
        /// </summary>
        private List<IconBase> cacheIconBase = new List<IconBase>();
        
        /// <summary>
        /// Maps each rate name to its grid panel. Dictionary.Add throws on a duplicate key, so two
        /// groups with the same rate name stop the load at the second one.
        /// </summary>
        private Dictionary<string, GachaLineupImageGridLayoutPanel> gachaLineupImageDataMap;     // ラインナップの画像表示領域のデータマップ

        public override string DefaultEmptyText { get { return string.Empty; } }
        protected override BodyType UseBodyType { get { return BodyType.VericalLayoutGroup; } }
        
        /// <summary>
        /// ユニットアイテムクリック時のイベント
        /// </summary>
        public Action<UnitEntity> OnClickUnit { get; set; }

        /// <summary>
        /// ガチャのラインナップ一覧を読み込みます。
        /// </summary>
        public async Task LoadLineupList(List<GachaLineupEntity> CurrentGachaLineupEntityList)
        {
            Clear();
            // The destroy pass happens before the map is replaced, so nothing from the old lineup
            // stays reachable through this list.
            foreach (IconBase item in this.cacheIconBase)
            {
                if (item?.gameObject != null)
                {
                    UnityEngine.Object.Destroy(item.gameObject);
                }
            }
            this.cacheIconBase.Clear();
            this.gachaLineupImageDataMap = new Dictionary<string, GachaLineupImageGridLayoutPanel>();
            
            // Discarding the task means exceptions from the load are not observed by the caller.
            _ = LoadIconImage(CurrentGachaLineupEntityList);
        }
        
        private async Task LoadIconImage(List<GachaLineupEntity> CurrentGachaLineupEntityList)
        {
            foreach(var data in CurrentGachaLineupEntityList)
            {
                // レアリティ表示パネルを読み込む
                var gachaLineupRarityScroll = GameObject.Instantiate(gachaLineupRarityScrollPrefab);
                await gachaLineupRarityScroll.LoadRarityIcon(data.DisplayRarity);
                // Keys combine the rate name with a suffix so the header and the grid of the same
                // group do not collide.
                this._listBody.Add(data.RateName + "panel", gachaLineupRarityScroll);
                cacheIconBase.Add(gachaLineupRarityScroll);
                
                // 画像表示パネルを読み込む 
                var gachaLineupImageGridLayoutPanel = GameObject.Instantiate(gachaLineupImageGridLayoutPrefab);
                gachaLineupImageDataMap.Add(data.RateName, gachaLineupImageGridLayoutPanel);
                this._listBody.Add(data.RateName + "grid", gachaLineupImageGridLayoutPanel);
                cacheIconBase.Add(gachaLineupImageGridLayoutPanel);
                var gachaLineupImageRectTransform = gachaLineupImageGridLayoutPanel?.GetComponent<RectTransform>();
                var rarityScrollRectTransform = gachaLineupRarityScroll?.GetComponent<RectTransform>();
                var rarityScrollWidth = rarityScrollRectTransform?.sizeDelta.x;
                if(gachaLineupImageRectTransform != null && rarityScrollWidth != null)
                {
                    // Makes the grid as wide as the rarity header while keeping its own height.
                    gachaLineupImageRectTransform.sizeDelta = new Vector2((float)rarityScrollWidth, gachaLineupImageRectTransform.sizeDelta.y);
                }
                // 画像を表示する
                var gridCount = 0;
                foreach (var unit in data.UnitIdList)
                {
                    var icon = gachaLineupImageDataMap[data.RateName].LoadUnitImage(unit);
                    // Shows the pickup marker only for units in the group's pickup list.
                    icon.ShowPickUpIcon(data.PickUpUnitIdList.Contains(unit));
                    // Forwards only the entity; the icon argument is dropped.
                    icon.OnClick = (UnitEntity unitEntity, UnitIcon icon) => { OnClickUnit?.Invoke(unitEntity); };
                    if (++gridCount >= 5)
                    {
                        gridCount = 0;
                        await UniRx.Observable.NextFrame();
                    }
                }
                foreach (var item in data.ItemEntityList)
                {
                    gachaLineupImageDataMap[data.RateName].LoadItemImage(item);
                    if (++gridCount >= 5)
                    {
                        gridCount = 0;
                        await UniRx.Observable.NextFrame();
                    }
                }
            }
        }
    }
}
