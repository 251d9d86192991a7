/*
 * Switches the scene view's layer flag as the battle moves through its logic states.
 */
using System;
using System.Linq;
using UniRx;

namespace Gemini
{
    /// <summary>
    /// バトルのビューフラグ更新用Binder
    /// </summary>
    public class BattleViewFlagBinder : DefaultBinder
    {
        /// <summary>
        /// Each call subscribes to BattleModel.OnState, filters to one state and, on every match,
        /// writes the given flag to model.View.LayerFlag; the subscription is added to Disposables.
        /// </summary>
        public void Bind(SceneModel model, BattleLogicState state, ViewLayerFlagName viewLayerFlag)
        {
            model.FindModel<BattleModel>().OnState.
                Where(s => s == state).
                Subscribe(s => model.View.LayerFlag = viewLayerFlag).
                AddTo(Disposables);
        }

        /// <summary>
        /// Four states share BattleAction; any state not listed here leaves the flag as last set.
        /// </summary>
        public override void Bind(SceneModel model)
        {
            Bind(model, BattleLogicState.Initialize, ViewLayerFlagName.BattleStart);
            Bind(model, BattleLogicState.Start, ViewLayerFlagName.BattleAction);
            Bind(model, BattleLogicState.TurnStartAnim, ViewLayerFlagName.BattleAction);
            Bind(model, BattleLogicState.Standby, ViewLayerFlagName.BattleAction);
            Bind(model, BattleLogicState.Command, ViewLayerFlagName.BattleMedalCommand);
            Bind(model, BattleLogicState.Action, ViewLayerFlagName.BattleAction);
            Bind(model, BattleLogicState.Win, ViewLayerFlagName.BattleWin);
            Bind(model, BattleLogicState.Lose, ViewLayerFlagName.BattleLose);
        }
    }
}
