/*
 * Drives the battle-end UI and server calls from the battle state stream. A Win shows a victory
 * animation; in a raid it also ends the raid battle on the server after a two-second delay, stores
 * the reward and reloads the raid quest. A Lose counts only when it comes with the last unit
 * group. It shows the home button and then either plays an escape sequence for a limited raid or
 * shows a quest-failed animation, and it runs a server call chosen by quest type. Each handler is
 * a separate subscription to the same stream, and all are added to Disposables; the home button
 * moves the battle to Exit.
 */
using System;
using UnityEngine;
using EventSystem = GeServerAgent;
using UnityEngine.UI;
using Define = GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using UniRx;
using UniRx.Triggers;

namespace Gemini
{
        public class BattleEndBinder : DefaultBinder
        {
        [SerializeField]
        private GameObject battleWinAnimationPrefab;
        private GameObject battleWinAnimationInstance;
        [SerializeField]
        private GameObject questFailedAnimationPrefab;
        private GameObject questFailedAnimationInstance;
        [SerializeField]
        private Button homeButton;
        [SerializeField]
        private AudioClip buttonSe;

        public override void Bind(SceneModel model)
        {
            var battle = model.FindModel<BattleModel>();
            var quest = model.FindModel<QuestModel>();

            battle.OnState
                .Where(s => s == BattleLogicState.Win)
                .Subscribe(s =>
                {
                    // The animation object is created once under this binder's transform, then
                    // reused and re-enabled on any later Win.
                    if (battleWinAnimationInstance == null)
                    {
                        battleWinAnimationInstance = Instantiate(battleWinAnimationPrefab, transform);
                    }

                    var animator = battleWinAnimationInstance.GetComponent<Animator>();
                    if (animator != null)
                    {
                        // Matching the animator speed to the battle UI time scale keeps the
                        // animation in step with the UI's speed setting.
                        animator.speed = TimeNode.BattleUI.Scale;
                    }

                    battleWinAnimationInstance.SetActive(true);
                })
                .AddTo(Disposables);


            battle.OnState.Where(s => s == BattleLogicState.Win)
                .Where(s => GeServerAgent.ServerProvider.Model.Quest.Context.QuestType == (Define.QuestType)ContextQuestType.Raid)
                .Subscribe(s =>
                {
                    // The raid end call starts two seconds later on the UI time node, so it
                    // follows the victory animation rather than racing it.
                    Observable.ReturnUnit().Delay(2, TimeNode.UI).Subscribe(async _ =>
                    {
                        try
                        {
                            var result = await RaidService.Instance.EndRaidBattle();
                            // The reward is stored on the quest model before the raid quest load
                            // is awaited.
                            quest.RaidRewardResult = result;
                            await model.Loader.LoadQuestAsync(model, (Define.QuestType)ContextQuestType.Raid);
                        }
                        catch (Exception e)
                        {
                            // A failure in either call goes to the exception handler; if
                            // EndRaidBattle throws, the reload is not attempted.
                            ExceptionHandler.Instance.Handle(e);
                        }
                    });
                })
                .AddTo(Disposables);

           
            // Requiring IsLastUnitGroup means a Lose for an earlier unit group triggers none of
            // the loss handlers below.
            battle.OnState
                .Where(s => s == BattleLogicState.Lose && battle.IsLastUnitGroup)
                .Subscribe(s =>
                {
                    homeButton.gameObject.SetActive(true);

                    // レイド
                    if (battle.IsRaid && RaidService.Instance.IsLimitedRaid() && battle.IsEscape)
                    {
                        foreach (var enemy in battle.Enemies)
                        {
                            BattleActionPlayer.PlayWithoutResult(battle, enemy, enemy.Resource.Reactions.GetEffect(BattleUnitReactions.Type.Death));
                            enemy.Wait(BattleUnit.WaitType.ActionEffect);
                        }
                        battle.EscapeAnimation();
                        return;
                    }
                    if (questFailedAnimationInstance == null)
                    {
                        questFailedAnimationInstance = Instantiate(questFailedAnimationPrefab, transform);
                    }
                    
                    var animator = questFailedAnimationInstance.GetComponent<Animator>();
                    if (animator != null)
                    {
                        animator.speed = TimeNode.BattleUI.Scale;
                    }
                    

                    questFailedAnimationInstance.SetActive(true);
                })
                .AddTo(Disposables);


            // For event, event story, hard and collab quests, a loss only ends the quest state
            // through QuestService.
            battle.OnState
                .Where(s => s == BattleLogicState.Lose && battle.IsLastUnitGroup)
                .Where(s => EventSystem.ServerProvider.Model.Quest.Context.QuestType == (Define.QuestType)ContextQuestType.Event
                || EventSystem.ServerProvider.Model.Quest.Context.QuestType == (Define.QuestType)ContextQuestType.EventStory
                || EventSystem.ServerProvider.Model.Quest.Context.QuestType == (Define.QuestType)ContextQuestType.HardQuest
                || EventSystem.ServerProvider.Model.Quest.Context.QuestType == (Define.QuestType)ContextQuestType.Collab)
                .Subscribe(async s =>
                {
                    await QuestService.Instance.EndState();
                })
                .AddTo(Disposables);

            // A raid loss ends the raid battle and stores the reward like a win, but without the
            // delay and without reloading the quest.
            battle.OnState
                .Where(s => s == BattleLogicState.Lose && battle.IsLastUnitGroup)
                .Where(s => EventSystem.ServerProvider.Model.Quest.Context.QuestType == (Define.QuestType)ContextQuestType.Raid)
                .Subscribe(async s =>
                {
                    try
                    {
                        var result = await RaidService.Instance.EndRaidBattle();
                        quest.RaidRewardResult = result;
                    }
                    catch (Exception e)
                    {
                        ExceptionHandler.Instance.Handle(e);
                    }
                })
                .AddTo(Disposables);

            battle.OnState
                .Where(s => s == BattleLogicState.Lose && battle.IsLastUnitGroup)
                .Where(s => EventSystem.ServerProvider.Model.Quest.Context.QuestType == (Define.QuestType)ContextQuestType.Dungeon)
                .Subscribe(async s =>
                {

                    try
                    {
                        // A dungeon loss pulls the player back from the dungeon stage; errors go
                        // to the exception handler.
                        await DungeonService.Instance.PullBackDungeonStage();
                    }
                    catch (Exception e)
                    {
                        ExceptionHandler.Instance.Handle(e);
                    }

                })
                .AddTo(Disposables);


            homeButton.OnPush(buttonSe, (button) =>
            {
                // Pressing home sets the battle state to Exit, and buttonSe is passed along as the
                // button's sound.
                battle.State = BattleLogicState.Exit;
            });
        }
        }
}
