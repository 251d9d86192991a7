/*
 * Keeps the battle-map sub view in step with the map model. Bind queues LoadAsync on the
 * preloader. LoadAsync initialises the sub view, then subscribes it to map switches, map updates
 * and event additions and removals.
 */
using UnityEngine;
using static System.Diagnostics.Debug;
using System.Threading.Tasks;
using System;
using UniRx;
using GeServerAgent.Utility;

namespace Gemini
{
    /// <summary>
    /// バトルマップの進行状態表示のバインダーです．
    /// </summary>
    public class BattleMapProgressBinder : DefaultBinder
    {
        [SerializeField] private BattleMapSubView subView;

        public override void Bind(SceneModel model)
        {
            model.FindModel<BattleMapPreloader>().PushPreloader(async () =>
            {
                await LoadAsync(model);
            });
        }

        public async Task LoadAsync(SceneModel model)
        {
            var map = model.FindModel<BattleMapModel>();

            subView.InitializeOnMain(map);

            // The sub view is shown or hidden straight from the flag each time it fires.
            map.OnSwitchMapAndUnitGroup.Subscribe(isActive =>
            {
                subView.gameObject.SetActive(isActive);
            });

            //マップ更新のたびにサブビューを更新する
            map.OnUpdateMap.Subscribe(flag => {
                // The flag is ignored; every update redraws the sub view from the whole map.
                subView.UpdateMap(map);
            }).AddTo(Disposables);

            map.OnAddEvent.Subscribe(key => {
                // The key passed by the model selects which event the sub view adds; removal uses
                // the same kind of key.
                subView.AddEvent(map, key);
            }).AddTo(Disposables);

            map.OnRemoveEvent.Subscribe(key => {
                subView.RemoveEvent(map, key);
            }).AddTo(Disposables);

        }
    }
}
