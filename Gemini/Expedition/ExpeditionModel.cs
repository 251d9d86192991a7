/*
 * Runs the expedition page's dialogs and callbacks and builds the "no attempts left" message. The
 * release-condition and unit-select dialogs are created from serialized prefabs only when first
 * needed. Quest-map display, squad updates and point-reward refreshes are passed to delegates that
 * outside code assigns. Area-selection requests go out through a subject. Initialize re-shows the
 * page dialog layer when the view switches between the pre-expedition and quest-map layers while a
 * unit-select dialog exists. GetResetDate computes when the attempt count next resets, always at
 * 05:00, for daily, weekly and monthly reset types.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Mission;
using GeServerAgent.Model.Service.ApiTask.Expedition;
using GeServerAgent.Utility;
using Gemini.Expedition;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace Gemini.Expedition
{
    /// <summary>
    /// エキスペディションに関するモデル
    /// </summary>
    public class ExpeditionModel : PageModelBase
    {
        /// <summary>
        /// エキスペディション開放条件Dialogプレハブ
        /// </summary>
        [SerializeField]
        private ExpeditionReleaseConditionDialog expeditionReleaseConditionDialogPrefab;

        /// <summary>
        /// エキスペディション開放条件Dialog
        /// </summary>
        private ExpeditionReleaseConditionDialog _expeditionReleaseConditionDialog;

        /// <summary>
        /// ユニット選択Dialogプレハブ
        /// </summary>
        [SerializeField]
        private ExpeditionUnitSelectDialog unitSelectDialogPrefab;

        /// <summary>
        /// ユニット選択Dialog
        /// </summary>
        private ExpeditionUnitSelectDialog _unitSelectDialog;

        /// <summary>
        /// ShowQuestMap invokes this before switching the layer flag; when it is null, only the
        /// layer switch happens.
        /// </summary>
        public Func<ExpeditionQuestMapLayer.ShowArg, Task> OnShowQuestMap;

        public Func<Func<Task>, Task> MoveBackground;
        public Action LeavePage;

        /// <summary>
        /// UpdateSquadInfo and UpdatePointRewardInfo call these with Invoke and no null check, so
        /// both must be assigned before those methods run, or a NullReferenceException is thrown.
        /// </summary>
        public Func<int, Task> UpdateSquadFunc;
        public Action UpdatePointRewardAction;

        /// <summary>
        /// Exposed only as the read-only OnShowSelectArea observable; ShowSelectArea pushes
        /// Unit.Default into it.
        /// </summary>
        private UniRx.Subject<UniRx.Unit> showSelectArea = new UniRx.Subject<UniRx.Unit>();

        public int SelectSquadNum { get; set; }

        public int LimitCookingNum { get; set; }

        /// <summary>
        /// 初期化。ページ表示時に１回だけ呼ばれる
        /// </summary>
        /// <param name="model"></param>
        public override void Initialize(SceneModel model)
        {
            // The subscription is tied to this component's lifetime through AddTo(this), so it
            // stops when the component is destroyed.
            model.View.OnLayerChangeTo(ViewLayerFlagName.PreExpedition, ViewLayerFlagName.ExpeditionQuestMap)
                .Subscribe(delegate (ViewLayerFlagName layer)
                {
                    // Only re-shows the dialog layer once a unit-select dialog has been deployed;
                    // before that, the layer change is ignored.
                    if (_unitSelectDialog != null)
                    {
                        Gemini.Resource.Cache.DialogPrefabCache.Instance.GetPageDialogViewLayer().ViewLayer.Show();
                    }
                }).AddTo(this);
        }

        /// <summary>
        /// 後始末。ページが非表示になるとき１回だけ呼ばれる
        /// </summary>
        /// <param name="model"></param>
        public override void Finalize(SceneModel model)
        {
        }

        public async Task DeployExpeditionReleaseConditionPanel(string placeName, IEnumerable<MissionEntity> missions, IDeployerComponent deployer)
        {
            // Only one release-condition dialog is kept; while the field is set, a later call
            // returns without showing the new placeName or missions.
            if (_expeditionReleaseConditionDialog != null)
            {
                return;
            }

            // The field is assigned only after the await completes, so two calls made before the
            // first deployment finishes can both pass the null check.
            _expeditionReleaseConditionDialog
                = await DialogComponentBase<ExpeditionReleaseConditionDialog.ShowParameter>
                    .DeployAsDialog<ExpeditionReleaseConditionDialog>(expeditionReleaseConditionDialogPrefab, deployer);
            _expeditionReleaseConditionDialog.Show(
                new ExpeditionReleaseConditionDialog.ShowParameter(
                    placeName,
                    missions
                )
            );
        }

        public async Task DeployExpeditionUnitSelectPanel(ExpeditionUnitSelectDialog.ShowParameter param, IDeployerComponent deployer)
        {
            // The unit-select dialog is deployed once and then reused; each call shows it again
            // with the new parameter.
            if (_unitSelectDialog == null)
            {
                _unitSelectDialog
                    = await DialogComponentBase<ExpeditionUnitSelectDialog.ShowParameter>
                        .DeployAsDialog<ExpeditionUnitSelectDialog>(unitSelectDialogPrefab, deployer);
            }
            _unitSelectDialog.Show(param);
        }

        /// <summary>
        /// クエストマップ画面表示
        /// </summary>
        /// <param name="model"></param>
        /// <param name="showArg"></param>
        public void ShowQuestMap(SceneModel model, ExpeditionQuestMapLayer.ShowArg showArg)
        {
            // The returned Task is not awaited, so the layer flag changes before any asynchronous
            // work in the handler finishes.
            OnShowQuestMap?.Invoke(showArg);
            model.View.LayerFlag = ViewLayerFlagName.ExpeditionQuestMap;
        }

        #region プレイヤー情報
        public IObservable<UniRx.Unit> OnShowSelectArea
        {
            get { return showSelectArea; }
        }


        public void ShowSelectArea()
        {
            showSelectArea.OnNext(UniRx.Unit.Default);
        }

        #endregion

        /// <summary>
        /// 部隊情報更新
        /// </summary>
        /// <returns></returns>
        public async Task UpdateSquadInfo(int squadNum)
        {
            await this.UpdateSquadFunc.Invoke(squadNum);
        }

        public void UpdatePointRewardInfo()
        {
            this.UpdatePointRewardAction.Invoke();
        }

        /// <summary>
        /// Returns a deferred action; the message is built when the action runs, but it uses the
        /// now value captured here.
        /// </summary>
        public Action ShowLimitMessageDialog(SceneModel model, DateTime now, CountResetType resetType)
        {
            Action action = () =>
            {
                string message = GetResetDate(now, resetType);

                model.View.ShowMessageDialog("出撃できません",
                    "挑戦回数が残っていないため、挑戦できません。" + "\n" + message,
                    () => { }
                    );
            };
            return action;
        }

        public string GetResetDate(DateTime now, CountResetType resetType)
        {
            string message = "このクエストの挑戦回数は、" + "\n" ;

            // Shifting back five hours makes times before 05:00 count as the previous day, which
            // matches a 05:00 reset. For example, 03:00 on day D becomes 22:00 on day D-1.
            var pickDate = now.AddHours(-5);
            DateTime resetDate;

            switch (resetType)
            {
                case CountResetType.Day:
                    resetDate = pickDate.AddDays(1);
                    // Keeps only the date of the shifted time plus one day and pins it to 05:00.
                    // For example, 03:00 on day D leads to a reset at 05:00 on day D, two hours
                    // later.
                    resetDate = new DateTime(resetDate.Year, resetDate.Month, resetDate.Day, 5, 0, 0);
                    message = message + resetDate.ToString("yyyy/MM/dd HH:mm") + "にリセットされます。";
                    break;
                case CountResetType.Week:
                    // Adds seven days to the shifted time, takes StartOfWeek with Monday from the
                    // Utility extension, then sets the time to 05:00.
                    var Monday = pickDate.AddDays(7).StartOfWeek(DayOfWeek.Monday);
                    resetDate = new DateTime(Monday.Year, Monday.Month, Monday.Day, 5, 0, 0);
                    message = message + resetDate.ToString("yyyy/MM/dd HH:mm") + "にリセットされます。";
                    break;
                case CountResetType.Month:
                    resetDate = pickDate.AddMonths(1);
                    // Day 1 replaces whatever day AddMonths produced, so month-length clamping has
                    // no effect. For example, 04:00 on the 1st shifts into the previous month, and
                    // the reset is 05:00 that same 1st, one hour away.
                    resetDate = new DateTime(resetDate.Year, resetDate.Month, 1, 5, 0, 0);
                    message = message +  resetDate.ToString("yyyy/MM/dd HH:mm") + "にリセットされます。";
                    break;
                case CountResetType.None:
                    // Replaces the whole message, including the prefix line, rather than appending
                    // to it.
                    message = "このクエストの挑戦回数はリセットされません。"+ "\n" +
                        "※挑戦回数はアップデートによりリセットされる場合があります";
                    break;
            }
            // An enum value not listed above returns only the prefix line.
            return message;
        }

    }
}
