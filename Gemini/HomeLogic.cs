/*
 * Runs the home scene's flow. On arrival at Home it reloads home data, except when coming from
 * Title, and then advances the home state. It plays BGM after resources load outside tutorials,
 * routes quest-start requests into the Quest scene, and starts the home tutorial when one is
 * active. Tutorial scenarios can also call this binder's public methods by name through
 * reflection.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Utility;
using Gemini.Resource;
using Gemini.Resource.Sound;
using System;
using System.Reflection;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace Gemini
{
    public class HomeLogic : DefaultBinder
    {
        public override void Bind(SceneModel model)
        {
            HomeModel home = model.FindModel<HomeModel>();

            // シーンロード完了後にこのシーンに到達したとき
            model.Loader.OnLoadCompleted.Where(f => f == SceneFlag.Home).Subscribe(async f => 
            {
                // Coming from Title skips the reload, but GoToNextState runs either way, and only
                // after any reload has finished.
                if(model.Loader.LastScene != SceneFlag.Title)
                {
                    await home.ReloadAsync(true);
                }
                home.GoToNextState(); 
            }).AddTo(Disposables);

            // リロード後にBGMを再生
            home.OnLoadResource
                .Where(_ => !TutorialInfo.Instance.IsTutorialActive()) // チュートリアル中は何もしない
                .Subscribe(_ => home.Resource.PlayBgm())
                .AddTo(Disposables);

            // スタートボタンを押したとき
            home.OnTransitionQuestPage.Subscribe(async (QuestType questType) =>
            {
                // InitialQuestType is set before branching because every path below reads it.
                QuestModel questModel = model.FindModel<QuestModel>();
                questModel.InitialQuestType = questType;

                // When Quest is already loaded, no scene load happens. The type is pushed to the
                // history only if it differs from the current one, and then the view switches to
                // QuestMain.
                if (model.Loader.CurrentScene == SceneFlag.Quest)
                {
                    if (questModel.questType.Value != questType)
                    {
                        questModel.QuestTypeHistories.Push(questType);
                    }
                    questModel.questType.Value = questModel.InitialQuestType;
                    model.View.LayerFlag = ViewLayerFlagName.QuestMain;
                }
                else if (questModel.InitialQuestType == QuestType.MainQuest)
                {
                    // The main quest loads with a layer history of QuestMain, QuestMap and
                    // QuestStageList, after selecting the latest stage, so back navigation walks
                    // through that stack.
                    var layerToLoadHistories = new ViewLayerFlagName[] { ViewLayerFlagName.QuestMain, ViewLayerFlagName.QuestMap, ViewLayerFlagName.QuestStageList };
                    questModel.SetLatestStage();
                    await model.Loader.LoadWithHistory(model, SceneFlag.Quest, layerToLoadHistories);
                }
                else
                {
                    // Other quest types do a plain load of the Quest scene.
                    await model.Loader.Load(SceneFlag.Quest, wait: true);
                }
            })
            .AddTo(this);

            // チュートリアルを再生
            home.OnPlayTutorial
                .Subscribe(async _ =>
                {
                    if (TutorialInfo.Instance.IsTutorialActive())
                    {
                        await TryPlayTutorialForHome();
                    }
                }).AddTo(Disposables);

            // This uses the same reflection dispatch as the header binder, resolved against this
            // binder's public methods.
            home.TutorialModel.OnInvokeMethod
                .Subscribe(arg =>
                {
                    if (arg == null)
                    {
                        return;
                    }
                    // メソッドを探す
                    var method = GetType().GetMethod(arg.MethodName); 
                    // 引数の用意("objectType"の値がnullになる対策)
                    var args = arg.ObjectType != null ? new object[] { arg.ObjectType } : null; 
                    method?.Invoke(this, args); // メソッドの引数にobject型nullは入らない...(引き数の数もわかんなくなりそうなので、UIButtonはこっちで処理したほうが良さげ)
                })
                .AddTo(this)
                .AddTo(home);
        }

        /// <summary>
        /// The method waits one delay tick and then checks the tutorial flag again before playing,
        /// because the flag can change during the wait. Its start and complete callbacks do
        /// nothing.
        /// </summary>
        private async Task TryPlayTutorialForHome()
        {
            // ビューの更新を待つ(ホーム画面ではViewModelをListenerを通して間接的に利用しているため)
            await TaskUtil.Delay(1);

            if (TutorialInfo.Instance.IsTutorialActive())
            {
                await ScenarioPlayerManager.Instance.PlayTutorial(
                    onStart: async () =>
                    {
                        await Task.CompletedTask;
                    },
                    onComplete: async () =>
                    {
                        await Task.CompletedTask;
                    },
                    isOpeningMovieMode: false
                );
            }
        }
    }
}
