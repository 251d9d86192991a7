/*
 * Builds a status panel for each living enemy one frame after battle Start and keeps it over its
 * unit on every LateUpdate. Each panel is fed HP, burst gauge and status-effect updates, and its
 * visibility follows the battle state. When a unit dies its panel fades out and the first living
 * enemy becomes the target. A tap on the click area raycasts the enemy bounds to pick a target.
 * ChangeTargetEnemy moves the target circle and plays a timed fade sequence, then writes the
 * target index to the server model. specifiedTargetStream is shared with the Action-state handler,
 * so starting a new circle sequence disposes the old one.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using GeServerAgent;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Model.Entity.ViewModel.Battle;
using GeServerAgent.Model.Entity.Define;

namespace Gemini
{
    public class BattleEnemyStatusBinder : DefaultBinder
    {
        [SerializeField]
        private CanvasGroup targetCircle;
        /// <summary>
        /// The Animator is looked up again on every access.
        /// </summary>
        private Animator TargetCircleAnim => targetCircle.gameObject.GetComponent<Animator>();
        private IDisposable specifiedTargetStream;

        [SerializeField]
        private RectTransform layout;
        [SerializeField]
        private BattleEnemyStatusPanel panelPrefab;

        [SerializeField]
        private UnityEngine.UI.Image targetClickArea;

        /// <summary>
        /// Reused by AdjustStatsuPanelPosition on every call instead of creating a new vector.
        /// </summary>
        private Vector3 AdjustPosition = new Vector3();

        public void BindUnit(BattleModel battle, BattleUnit u, SceneModel model, bool isAllBossHpSlider)
        {
            var panel = Instantiate(panelPrefab, layout);
            
            panel.Initialize(battle, u, u.BattleAttribute.GetIcon(), model, ChangeTargetEnemy, isAllBossHpSlider);

            // The unit's bounds are taken from node 0; for a two-for-one node they are widened
            // with node 1 by component-wise min and max.
            var firstBounds = u.Node.Bounds(0);
            var minPos = firstBounds.min;
            var maxPos = firstBounds.max;

            if (u.Node.IsTwoForOne)
            {
                var secondBounds = u.Node.Bounds(1);
                minPos = Vector3.Min(minPos, secondBounds.min);
                maxPos = Vector3.Max(maxPos, secondBounds.max);
            }
            
            var screenMinPoint = Camera.main.WorldToScreenPoint(minPos);
            var screenMaxPoint = Camera.main.WorldToScreenPoint(maxPos);
            
            // The fraction of the screen the bounds cover. For example, a 400 by 300 pixel box on
            // a 1920 by 1080 screen gives 120000 / 2073600, about 0.058.
            float areaRatio = ((float)(screenMaxPoint.x - screenMinPoint.x) * (screenMaxPoint.y - screenMinPoint.y)) / (Screen.width * Screen.height);
            
            Action updatePanelPosition = null;

            // A small enemy, or any battle with more than one enemy, gets a panel that follows the
            // unit. A single large enemy gets a panel fixed at the enemy group centre.
            if (areaRatio < 0.2f ||
                battle.Enemies.Count > 1)
            {
                var startPos = u.Node.IsTwoForOne ? u.Node.Position(1) : Vector3.zero;
                // The offset keeps x at zero and lifts the panel from node 0 to the top (and front
                // z) of the bounds. A two-for-one unit is tracked from node 1's start position
                // plus the main move distance.
                var panelPos = new Vector3(0,maxPos.y - u.Node.Position(0).y,maxPos.z - u.Node.Position(0).z);

                updatePanelPosition = () =>
                {
                    var nowPos = u.Node.IsTwoForOne ? startPos + u.Node.GetMainMoveDistance() : u.Node.Position(0);
                    panel.transform.localPosition = battle.Model.Camera.WorldToUiLocal(nowPos + panelPos, layout);
                    AdjustStatsuPanelPosition(panel.transform, u.Entity);                   
                };
            }
            else
            {
                updatePanelPosition = () =>
                {
                    panel.transform.localPosition = battle.Model.Camera.WorldToUiLocal(battle.Field.EnemyGroupCenter, layout);
                    AdjustStatsuPanelPosition(panel.transform, u.Entity);
                };
            }

            // Running it once now places the panel before the first LateUpdate.
            updatePanelPosition?.Invoke();

            if (u.Node.IsTwoForOne)
            {
                panel.ChangeStatusEffectTextXPosition(battle.Model.Camera.WorldToUiLocal(u.Node.PositionConsiderMultiple(u), panel.transform as RectTransform).x);
            }
            

            panel.LateUpdateAsObservable()
                .Subscribe(_ => updatePanelPosition?.Invoke())
                .AddTo(Disposables);

            battle.OnFinalize
                .Subscribe(_ =>
                {
                    // Clearing the delegate on finalize makes the LateUpdate subscription's
                    // ?.Invoke do nothing from then on.
                    updatePanelPosition = null;
                })
                .AddTo(Disposables);

            u.OnHP.Subscribe(x =>
            {
                panel.SetHP(x, u.MaxHp);
            })
            .AddTo(Disposables);

            u.OnBurstGage.Subscribe(x =>
            {
                // The gauge is divided by 100 for the panel, so 45 becomes 0.45.
                float burstValue = u.BurstGage / (float)100;
                panel.SetBurst(burstValue);
            })
            .AddTo(Disposables);

            u.OnStatusEffects.Subscribe(effects =>
            {
                // Effects whose sub type has no icon are dropped rather than shown empty.
                var icons = effects
                    .Select(e => battle.Resource.GetIcon(e.SubType()))
                    .Where(i => i != null)
                    .Select(i => i.sprite);
                panel.SetStatusEffects(icons);

            })
            .AddTo(Disposables);

            
             u.OnAddStatusEffect.Subscribe(effect =>
             {
                 var icon = battle.Resource.GetIcon(effect);
                 if (icon != null)
                 {
                     panel.PushStatusEffectText(icon.textSprite);
                 }
             })
                .AddTo(Disposables);
             

            var canvasGroup = panel.GetComponent<CanvasGroup>();

            // After a death the panel fades to 0 over 0.5 seconds of UI time. Then the first enemy
            // in list order whose entity is alive becomes the target; if none is alive, the target
            // is left unchanged.
            u.OnIsDead
                .Where(b => b)
                .SelectMany(b => canvasGroup.FadeTo(0, 0.5f, TimeNode.UI))
                .Subscribe(_ =>
                {
                    var nextEnemy = battle.Enemies.Where(e => e.Entity.IsAlive).FirstOrDefault();
    　　　　　　　　　　　 if (nextEnemy != null) 
                   　　　　{
                        ServerProvider.Model.Battle.ChangeSpecifiedTargetIndex(nextEnemy.Index.Value);
                    }
                })
                .AddTo(Disposables);

            // Effect colour alpha is applied only while the unit is alive, so it cannot undo the
            // death fade.
            u.OnEffectColor
                .Where(_ => u.IsAlive)
                .Subscribe(color =>
                {
                    canvasGroup.alpha = color.a;
                })
                .AddTo(Disposables);


            // Captured by the closures below and shared by this unit's handlers: visible is the
            // state-driven flag, and lifetime is a short display timer.
            float lifetime = 0;
            bool visible = false;

            Action updateVisible = () =>
            {
                // The burst maximum is corrected only in Compute during manual play.
                if (battle.State == BattleLogicState.Compute && !battle.IsAutoBattle && !battle.IsSkipping)
                {
                    panel.CorrectBurstGageMax();
                }

                // Panels stay shown in Command, Compute and Link, and at all times during auto
                // battle or skipping.
                visible = battle.State == BattleLogicState.Command ||
                    battle.State == BattleLogicState.Compute ||
                    battle.State == BattleLogicState.Link ||
                    battle.IsAutoBattle ||
                    battle.IsSkipping;

                panel.SetVisible(visible);

                if (visible && !battle.IsAutoBattle && !battle.IsSkipping)
                {
                    panel.PlayRoopAnimation();
                }
            };

            updateVisible();

            battle.OnState.Subscribe(s =>
            {
                updateVisible();
            })
                .AddTo(Disposables);

            // HP changing during Action, when panels are otherwise hidden, shows this panel and
            // resets a one-second timer.
            u.OnHP.Where(_ => battle.State == BattleLogicState.Action)
                .Subscribe(hp =>
                {
                    lifetime = 1.0f;
                    if (!visible)
                    {
                        panel.SetVisible(true);
                        panel.PlayRoopAnimation();
                    }
                })
                .AddTo(Disposables);

            // The timer counts down on UI time only while the panel is hidden by state, and it
            // hides the panel when it reaches zero; if the state makes the panel visible, the
            // countdown stops.
            panel.UpdateAsObservable()
                .Where(_ => !visible && lifetime > 0)
                .Subscribe(_ =>
                {
                    lifetime -= TimeNode.UI.Delta;

                    if (lifetime <= 0)
                    {
                        panel.SetVisible(false);
                    }
                })
                .AddTo(Disposables);
        }

        private void AdjustStatsuPanelPosition(Transform statusPanel, StageUnitEntity unit)
        {
            // The entity's HP bar offsets are added after the world-to-UI conversion, each time
            // the position is updated.
            AdjustPosition.Set(statusPanel.localPosition.x + unit.HpBarOffsetX, statusPanel.localPosition.y + unit.HpBarOffsetY, statusPanel.localPosition.z);
            statusPanel.localPosition = AdjustPosition;
        }

        public override void Bind(SceneModel data)
        {
            var battle = data.FindModel<BattleModel>();

            // Initialize Status
            battle.OnState
                .Where(s => s == BattleLogicState.Start)
                .DelayFrame(1)
                .Subscribe(_ =>
                {
                    // One frame after Start, every enemy alive at that moment gets a panel.
                    foreach (var u in battle.Enemies.Where(e => e.IsAlive))
                    {
                        // The flag is true only when no enemy in the battle is a boss.
                        BindUnit(battle, u, data, battle.Enemies.All(boss => !boss.Entity.IsBoss));
                    }  
                })
                .AddTo(Disposables);

            targetClickArea
                .OnPointerDownAsObservable()
                .Subscribe(_ =>
                {
                    var ray = Camera.main.ScreenPointToRay(Input.mousePosition);

                    // The first non-dead enemy in list order whose bounds the ray hits, also
                    // checking node 1 for a two-for-one unit.
                    var target = battle.Enemies.Where(x => !x.IsDead && (x.Node.Bounds(0).IntersectRay(ray) || (x.Node.IsTwoForOne && x.Node.Bounds(1).IntersectRay(ray)))).FirstOrDefault();

                    if (target == null)
                    {
                        // A tap that hits no enemy leaves the target and the circle unchanged.
                        return;
                    }
                    ChangeTargetEnemy(data, target);
                })
                .AddTo(Disposables);

            battle.OnState
                .Where(s => s == BattleLogicState.Action)
                .Subscribe(_ =>
                {
                    // Entering Action cancels any running circle sequence and replaces it with a
                    // 0.2-second fade-out that then deactivates the circle.
                    if (specifiedTargetStream != null)
                    {
                        specifiedTargetStream.Dispose();
                    }

                    specifiedTargetStream = Observable
                        .Return(Unit.Default)
                        .SelectMany(x => targetCircle.FadeTo(0, 0.2f, TimeNode.UI))
                        .Subscribe(x =>
                        {
                            targetCircle.gameObject.SetActive(false);
                        })
                        .AddTo(Disposables);
                })
                .AddTo(Disposables);
        }

        private void ChangeTargetEnemy(SceneModel data, BattleUnit e)
        {
            if (specifiedTargetStream != null)
            {
                specifiedTargetStream.Dispose();
            }

            // Turning the object off and on again restarts its Animator before it is made
            // transparent and moved.
            targetCircle.gameObject.SetActive(false);
            targetCircle.gameObject.SetActive(true);
            targetCircle.alpha = 0;

            targetCircle.transform.localPosition = data.Camera.WorldToUiLocal(e.Node.PositionConsiderMultiple(e) + e.Node.LocalCenterConsiderMultiple(e), targetCircle.transform.parent as RectTransform);
            // The hold time is the length of the clip now playing on animator layer 0.
            float animTime = TargetCircleAnim.GetCurrentAnimatorClipInfo(0)[0].clip.length;
            // The sequence fades in over 0.2 seconds of UI time, holds for the clip length on
            // battle time, fades out, waits 0.2 seconds and then deactivates the circle.
            specifiedTargetStream = Observable
                .Return(Unit.Default)
                .SelectMany(x => targetCircle.FadeTo(1, 0.2f, TimeNode.UI))
                .Delay(animTime, TimeNode.Battle)
                .SelectMany(x => targetCircle.FadeTo(0, 0.2f, TimeNode.UI))
                .Delay(0.2f, TimeNode.Battle)
                .Do(x =>
                {
                    targetCircle.gameObject.SetActive(false);
                })
                .Subscribe()
                .AddTo(Disposables);

            // The server model's target index is updated as soon as the sequence starts, not when
            // it ends.
            ServerProvider.Model.Battle.ChangeSpecifiedTargetIndex(e.Index.Value);
        }
    }
}
