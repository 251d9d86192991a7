/*
 * Sets up and fills the panel where units are chosen for an expedition quest. OnDialogDeploy
 * creates the panel from the serialized reference and keeps the result in
 * _expeditionUnitSelectPanel. OnDialogShow passes the fields of ShowParameter on to that panel
 * through SetDisplayInfo. OnDialogUndeploy clears the stored panel, so deploy must run before any
 * show.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Expedition;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// 探索派遣ユニット選択ダイアログ.
    /// </summary>
    public class ExpeditionUnitSelectDialog : DialogComponentBase<ExpeditionUnitSelectDialog.ShowParameter>
    {
        /// <summary>
        /// Reference handed to Deploy, kept apart from the deployed instance held in
        /// _expeditionUnitSelectPanel.
        /// </summary>
        [SerializeField]
        private ExpeditionUnitSelectPanel ExpeditionUnitSelectPanel;

        /// <summary>
        /// 表示パラメータ.
        /// </summary>
        public class ShowParameter
        {
            /// <summary>
            /// クエスト情報.
            /// </summary>
            public ExpeditionQuestInfoEntity QuestInfo { get; }

            /// <summary>
            /// 編成番号.
            /// </summary>
            public int SelectSquadNum { get; }

            /// <summary>
            /// 食事アイテムID.
            /// </summary>
            public long? MealID { get; }

            /// <summary>
            /// 食事アイテムの数量.
            /// </summary>
            public int? MealQuantity { get; }

            /// <summary>
            /// 再派遣ユニットIDs.
            /// </summary>
            public List<long> ReExpeditionUnitIDs { get; }

            /// <summary>
            /// 再派遣であるか.
            /// </summary>
            public bool IsReExpedition { get; }

            /// <summary>
            /// コンストラクタ.
            /// </summary>
            public ShowParameter(ExpeditionQuestInfoEntity entity, int squadNum, long? mealID = null, int? mealQuantity = null, List<long> unitIDs = null, bool isReExpedition = false)
            {
                QuestInfo = entity;
                SelectSquadNum = squadNum;
                MealID = mealID;
                MealQuantity = mealQuantity;
                // A null list stays null, so ReExpeditionUnitIDs can be null when no units were
                // given.
                if (unitIDs != null)
                {
                    // Copies the list, so later changes to the caller's list do not change the IDs
                    // held here.
                    ReExpeditionUnitIDs = new List<long>(unitIDs);
                }
                IsReExpedition = isReExpedition;
            }
        }

        /// <summary>
        /// Panel returned by Deploy, which SetDisplayInfo uses; null before deploy and after
        /// undeploy.
        /// </summary>
        private ExpeditionUnitSelectPanel _expeditionUnitSelectPanel = null;

        /// <summary>
        /// 本体生成時のコールバック.
        /// </summary>
        protected override async Task OnDialogDeploy()
        {
            // While an instance is held, deploying again reuses it instead of creating a second
            // panel.
            if (_expeditionUnitSelectPanel == null)
            {
                _expeditionUnitSelectPanel = await ExpeditionUnitSelectPanel.Deploy(ExpeditionUnitSelectPanel, this);
            }
        }

        /// <summary>
        /// 非表示時のコールバック.
        /// </summary>
        protected override void OnDialogHide()
        {
        }

        /// <summary>
        /// 表示時のコールバック.
        /// </summary>
        protected override void OnDialogShow(ShowParameter param)
        {
            // 表示用の情報設定
            SetDisplayInfo(param.QuestInfo, param.SelectSquadNum, param.MealID, param.MealQuantity, param.ReExpeditionUnitIDs, param.IsReExpedition);
        }

        /// <summary>
        /// 本体破棄時のコールバック.
        /// </summary>
        protected override void OnDialogUndeploy()
        {
            // Clearing the field makes the next OnDialogDeploy create a new panel.
            _expeditionUnitSelectPanel = null;
        }

        /// <summary>
        /// 表示用の情報設定.
        /// </summary>
        public void SetDisplayInfo(ExpeditionQuestInfoEntity entity, int squadNum, long? mealID, int? mealQuantity, List<long> unitIDs, bool isReExpedition)
        {
            // If called before deploy or after undeploy, the field is null and this call throws a
            // NullReferenceException.
            _expeditionUnitSelectPanel.DisplayInfo(entity, squadNum, mealID, mealQuantity, unitIDs, isReExpedition);
        }
    }
}
