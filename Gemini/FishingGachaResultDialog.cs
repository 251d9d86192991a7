/*
 * Builds and shows the result screen of a fishing gacha draw. SetResult clears earlier icons and
 * adds a unit or item icon for each result entry. It adds a rainbow coin icon when coins were
 * gained and icons for each item of any attached reward, then hands the newly obtained units to
 * the newcomer panel. appearedNewUnitIdList collects the unit ids marked new, so each id is
 * flagged once, and UnitSelfIntroduction loads stand images for them. AppearDialog relies on that
 * list, so it has to follow SetResult. It empties the list when done.
 */
using Gemini.Gacha;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// ガチャ結果ダイアログ
    /// </summary>
    public class FishingGachaResultDialog : DialogComponentBase<FishingGachaResultDialog.ShowParameter>
    {
        public class ShowParameter
        {
        }

        [SerializeField]
        private FishingGachaResultDialogPanel dialogPanelPrefab;

        [SerializeField]
        private GameObject rainbowCoinPrefab;

        /// <summary>
        /// Set by SetResult. UnitSelfIntroduction uses it without a null check, while AppearDialog
        /// checks it.
        /// </summary>
        GachaNewComerPanel gachaNewComerPanel = null;

        /// <summary>
        /// このダイアログを表示したシーン.
        /// </summary>
        internal MonoBehaviour Parent => Deployer as MonoBehaviour;

        private FishingGachaResultDialogPanel _dialogPanel;

        private static FishingGachaResultDialog _dialogInstance = default;

        private Action onHideCallback = default;

        protected override void OnDialogShow(ShowParameter param)
        {
        }

        public async Task SetResult(GachaDrawResultEntity result, GachaNewComerPanel newComerPanel)
        {
            gachaNewComerPanel = newComerPanel;
            var resultItemList = result.ResultItems;
            // A null or empty result returns before anything is cleared, so the previous draw's
            // icons and new-unit list are left as they were.
            if (resultItemList == null || resultItemList.Count() < 1)
            {
                return;
            }

            // Clearing first makes the new flag apply per draw, not across draws.
            appearedNewUnitIdList.Clear();
            _dialogPanel.ClearIcon();

            /// ガチャ結果表示部
            foreach (var resultItem in resultItemList)
            {
                if (resultItem.UnitId != null)
                {
                    long unitId = resultItem.UnitId.Value;
                    // Only the first appearance of an id listed in NewUnitIds counts as new. If
                    // unit 10 appears twice, SetUnitIcon adds it to the list on the first pass, so
                    // the second icon is not flagged.
                    bool isNew = result.NewUnitIds.Contains(unitId) && !appearedNewUnitIdList.Contains(unitId);
                    SetUnitIcon(unitId, isNew);
                }
                else if (resultItem.ItemId != null)
                {
                    // When ItemId is present, ItemType and Quantity are read with .Value, so they
                    // are expected to have values too.
                    SetItemIcon(resultItem.ItemType.Value, resultItem.ItemId.Value, resultItem.Quantity.Value);
                }
            }

            // レインボーコインの、演出付与はなし
            int coinCount = result.GainedRainbowCoin;
            if (0 < coinCount)
            {
                // The coin object is created with no parent; AddIcon then moves it under a result
                // wrapper.
                GameObject rainbow = GameObject.Instantiate(rainbowCoinPrefab, null);
                _dialogPanel.AddIcon(rainbow.transform as RectTransform, string.Format("レインボーレアコイン×{0}", coinCount));
            }

            // 報酬用スロット、コースガチャの場合は別でセット
            long id = result.RewardId;
            // A RewardId of 0 means the draw has no reward slot.
            if (id != 0)
            {
                var reward = ItemService.Instance.GetReward(id);
                foreach (var item in reward.Items)
                {
                    // UNIT_SLOT reward items use the same unit path, with item.Id taken as the
                    // unit id, and share the same new-flag check.
                    if (item.ItemType == ItemType.UNIT_SLOT) // ユニット
                    {
                        long unitId = item.Id;
                        bool isNew = result.NewUnitIds.Contains(unitId) && !appearedNewUnitIdList.Contains(unitId);
                        SetUnitIcon(unitId, isNew);
                    }
                    else
                    {
                        SetItemIcon(item.ItemType, item.Id, item.Quantity);
                    }
                }
            }
            // This runs after every icon is added, so appearedNewUnitIdList already holds all new
            // units of this draw.
            await UnitSelfIntroduction();
        }

        /// <summary>
        /// ユニット紹介
        /// </summary>
        public async Task UnitSelfIntroduction()
        {
            gachaNewComerPanel.SceneModel = this.SceneModel;
            // When the animation finishes, the skip overlay and the panel are hidden and the panel
            // is refreshed.
            gachaNewComerPanel.OnCompleted = () =>
            {
                if (gachaNewComerPanel != null)
                {
                    // スキップ演出を消して
                    gachaNewComerPanel.SkipDialog.gameObject.SetActive(false);
                    gachaNewComerPanel.gameObject.SetActive(false);
                    gachaNewComerPanel.Refresh();
                }
            };

            Dictionary<string, Sprite> newUnitDic = new Dictionary<string, Sprite>();
            // Each stand image is loaded and awaited in turn. Keys are unit ids as strings, and a
            // repeated id keeps its first sprite.
            foreach (long unitId in appearedNewUnitIdList)
            {
                var sprite = await UnitStandImageSetting.CreateInstance(unitId).Load();
                if (!newUnitDic.ContainsKey(unitId + ""))
                {
                    newUnitDic.Add(unitId + "", sprite);
                }
            }
            // Play gets the dictionary even when no new unit was found, in which case it is empty.
            gachaNewComerPanel.Play(newUnitDic);
        }

        private void SetUnitIcon(long unitId, bool isNew)
        {
            UnitEntity entity = UnitService.Instance.CreateEmptyUnitEntity(unitId);

            // ユニットアイコン作成
            UnitIcon icon = UnitIcon.GetInstance(entity, null, true, false);

            // 新規フラグがtrueなら
            if (isNew)
            {
                // 獲得したことがあるユニット一覧に追加
                appearedNewUnitIdList.Add(unitId);
            }

            // 顔画像をロードする
            icon.LoadFaceImage();
            icon.ShowNewIcon(isNew);
            _dialogPanel.AddIcon(icon.transform as RectTransform, entity.GetName() + "×1");
        }

        private void SetItemIcon(ItemType itemType, long itemId, int itemQuantity)
        {
            var item = ItemService.Instance.GetMasterItem(itemType, itemId, itemQuantity);
            // The item icon is made without a parent; AddIcon moves it under a result wrapper.
            ItemIcon icon = SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.MakeItemIcon(null, item, false, true, null, true);
            _dialogPanel.AddIcon(icon.transform as RectTransform, $"{item.Name}×{item.Quantity}");
        }

        protected override void OnDialogHide()
        {
        }

        /// <summary>
        /// ダイアログコンテンツの非同期初期化を行う.
        /// </summary>
        /// <returns>非同期初期化処理のタスク.</returns>
        protected override async Task OnDialogDeploy()
        {
            // コンテンツを生成する.
            if (_dialogPanel == null)
            {
                // The new panel starts hidden and stays hidden until AppearDialog activates it.
                _dialogPanel = await dialogPanelPrefab.Deploy<FishingGachaResultDialogPanel>(dialogPanelPrefab, this, new LayoutOption());
                _dialogPanel.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// 結果を表示する
        /// </summary>
        public void AppearDialog()
        {
            // The newcomer panel is shown only if a new unit was recorded. The list is cleared
            // afterwards, so calling this a second time will not show the panel again.
            if (gachaNewComerPanel != null && 0 < appearedNewUnitIdList.Count)
            {
                gachaNewComerPanel.gameObject.SetActive(true);
            }
            _dialogPanel.gameObject.SetActive(true);
            Dimmer.Enabled = true;
            gameObject.SetActive(true);
            appearedNewUnitIdList.Clear();
        }

        /// <summary>
        /// ダイアログコンテンツの非同期アンロードを行う.
        /// </summary>
        protected override void OnDialogUndeploy()
        {
            // Dropping the reference makes the next deploy build a fresh panel.
            _dialogPanel = null;
        }

        public List<long> appearedNewUnitIdList = new List<long>();

        public ReactiveProperty<bool> isFinishedAddUnitId = new ReactiveProperty<bool>();
    }
}
