/*
 * Plays a battle action's effect data for a user unit. On each hit callback it applies the command
 * result's step results to the targets and spawns hit, miss and reaction effects on them. The
 * constructor registers the instance with the battle's resources. The coroutine Play starts the
 * effect on the main target, then polls each frame until playback ends, firing the last-hit
 * callback once and stopping early on cancellation. The private Play builds an
 * ActionEffectDataPlayer whose location, shadow-color, target-color and hit delegates are closures
 * over the user, the target and the two-for-one flags, while hitIndex carries hit order across
 * OnHit calls.
 */
using System.Collections;
using System.Linq;
using System.Threading;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Utility;
using UnityEngine;
using Spine.Unity;

namespace Gemini
{

public class BattleActionPlayer : BaseActionPlayer
{
    /// <summary>
    /// Immutable options for a unit drawn as two objects. IsOneToTwo treats both objects as one
    /// user and uses every transform for centers. IsSeparate plays on just one object, and IsSecond
    /// picks the second object, its animation prefab and the sub effect data. All default to false,
    /// which gives an ordinary single-object play.
    /// </summary>
    public class TwoForOneActionFlags
    {
        public bool IsOneToTwo { get; }
        public bool IsSeparate { get; }
        public bool IsSecond { get; }
        public TwoForOneActionFlags(bool isOneToTwo = false, bool isSeparate = false, bool isSecond = false)
        {
            IsOneToTwo = isOneToTwo;
            IsSeparate = isSeparate;
            IsSecond = isSecond;
        }
    }


    BattleModel battle;

    /// <summary>
    /// Command result whose steps OnHit applies; players made by the static Play get null here.
    /// </summary>
    BattleCommandResult result;

    /// <summary>
    /// effectData drives the normal or first play; effectSubData is used only when the coroutine
    /// Play is flagged as the second object of a pair.
    /// </summary>
    ActionEffectData effectData;
    ActionEffectData effectSubData;

    /// <summary>
    /// Count of hits handled so far; it selects the step results for the next OnHit, which stops
    /// applying once the count passes result.LastStep.
    /// </summary>
    int hitIndex;

    /// <summary>3連同時攻撃の各順序</summary>
    int syncOrder;

    /// <summary>
    /// Reports only the first entry of players; with no entries it counts as done, so the coroutine
    /// fires OnLastHit on its first pass.
    /// </summary>
    public bool IsDoneLastHit => !players.Any() ? true : players.First().IsDoneLastHit;

    public ActionEffectData DefaultHitEffect { get; set; }


    /// <summary>
    /// syncOrder feeds the horizontal spread in GetLocation; the effect is drawn on the
    /// ActiveCharacter layer group.
    /// </summary>
    public BattleActionPlayer(BattleModel battle, BattleCommandResult result, ActionEffectData effectData, int syncOrder, ActionEffectData effectSubData = null)
    {
        model = battle.Model;
        this.battle = battle;
        this.result = result;
        this.syncOrder = syncOrder;

        this.effectData = effectData;
        this.effectSubData = effectSubData;

        NormalLayerGroup = SceneWorld.Group.ActiveCharacter;

        battle.Resource.AddActionPlayer(this);
    }


    /// <summary>
    /// Base cleanup runs first, then references to the battle, result and data are dropped.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();

        battle = null;

        result = null;

        effectData = null;

        DefaultHitEffect = null;
    }


    /// <summary>
    /// A null user falls back to the first character whose node has objects; First throws if no
    /// such character exists.
    /// </summary>
    public IEnumerator Play(BattleUnit user, System.Action OnLastHit, System.Threading.CancellationToken? token = null)
    {
        if (user == null) user = battle.Characters.First(u => u.Node.Objects != null);

        return Play(user.Index, user.Node.Objects, user.BattleAttribute, OnLastHit, user.Timer, token: token);
    }

    /// <summary>
    /// The effect starts synchronously on the first MoveNext; after that the coroutine yields once
    /// per frame while IsPlaying.
    /// </summary>
    public IEnumerator Play(BattleUnitIndex userIndex, GameObject[] userObjects, BattleAttribute userAttribute, System.Action OnLastHit, TimeNode timer, TwoForOneActionFlags twoForOneActionFlags = null, System.Threading.CancellationToken? token = null)
    {
        try
        {
            var isSecond = twoForOneActionFlags != null && twoForOneActionFlags.IsSecond;
            // The second object of a pair uses the sub data and plays muted, so the pair's sound
            // is heard once.
            Play(isSecond ? effectSubData : effectData, userIndex, userObjects, userAttribute, target: result.MainTarget, targetOffset: Vector3.zero, timer: timer, isAudioEnabled: !isSecond, twoForOneFlags: twoForOneActionFlags);
        }
        catch (System.Exception e)
        {
            // Setup errors are logged and rethrown, so they surface from the caller's first
            // MoveNext.
            GeLogger.Error(e);
            throw;
        }

        while (IsPlaying)
        {
            if (token != null && token.Value.IsCancellationRequested)
            {
                // キャンセル時はフェードアウトさせない = Effectを強制終了
                Stop();
                yield break;
            }

            // OnLastHit is cleared after the call so it fires at most once, even though
            // IsDoneLastHit stays true.
            if (OnLastHit != null && IsDoneLastHit)
            {
                OnLastHit();
                OnLastHit = null;
            }

            yield return null;
        }
    }


    /// <summary>
    /// A two-for-one user gets two separate plays of the same data, one per object: the first with
    /// audio, the second muted and flagged as second.
    /// </summary>
    public static void PlayWithoutResult(BattleModel battle, BattleUnit user, ActionEffectData data)
    {
        if (user.Node.IsTwoForOne)
        {
            Play(battle, user, data, true, new TwoForOneActionFlags(false, true, false));
            Play(battle, user, data, false, new TwoForOneActionFlags(false, true, true));
        }
        else
        {
            Play(battle, user, data);
        }
    }

    /// <summary>
    /// Creates a fresh player with no command result, syncOrder 0 and no target, so locations are
    /// computed against a zero target position.
    /// </summary>
    public static BattleActionPlayer Play(BattleModel battle, BattleUnit user, ActionEffectData data, bool isAudioEnabled = true, TwoForOneActionFlags twoForOneActionFlags = null)
    {
        var player = new BattleActionPlayer(battle, null, data, 0);
        player.Play(data, user.Index, user.Node.Objects, user.BattleAttribute, target: null, targetOffset: Vector3.zero, timer: user.Timer, isAudioEnabled:isAudioEnabled, twoForOneFlags:twoForOneActionFlags);
        return player;
    }

    void Play(ActionEffectData data, BattleUnitIndex userIndex, GameObject userObject, BattleAttribute userAttribute, BattleUnit target, Vector3 targetOffset, TimeNode timer, bool isAudioEnabled = true)
    {
        Play(data, userIndex, new []{userObject}, userAttribute, target, targetOffset, timer, isAudioEnabled);
    }

    void Play(ActionEffectData data, BattleUnitIndex userIndex, GameObject[] userObjects, BattleAttribute userAttribute, BattleUnit target, Vector3 targetOffset, TimeNode timer, bool isAudioEnabled = true, TwoForOneActionFlags twoForOneFlags = null)
    {
        // Null data does nothing; the timer is stored before any delegate can read it.
        if (data == null) return;
        this.timer = timer;

        // The unit may be null; then there is no animation prefab and modelScale falls back to 1.
        var user = battle.GetUnit(userIndex);

        var isOneToTwo = twoForOneFlags != null && twoForOneFlags.IsOneToTwo;
        var isSeparate = twoForOneFlags != null && twoForOneFlags.IsSeparate;
        var isSecond = twoForOneFlags != null && twoForOneFlags.IsSecond;
        
        // The first object uses the first animation prefab, and the second object uses the one at
        // index 1.
        var userAnimParticle = !isSecond ? user?.Resource.AnimationPrefabs?.FirstOrDefault() : user?.Resource.AnimationPrefabs?.ElementAtOrDefault(1);
        // Units with their own resources use the field's default scale; other units use their
        // enemy entity's ResourceScale.
        var modelScale = user != null
            ? (user.Resource.HasUnitResource
                ? battle.Field.DefaultUnitScale
                : user.Entity.GetEnemy().ResourceScale)
            : 1f;
        
        var player = MakePlayer(isAudioEnabled, userAnimParticle, modelScale);
        player.Data = data;
        // A separate play binds only object 0, or object 1 when it is the second; otherwise every
        // user object is bound.
        var targetObjects = isSeparate ? new[] {userObjects.ElementAtOrDefault(isSecond ? 1 : 0)} : userObjects;
        var userTransforms = targetObjects.Select(o => o.transform).ToArray();
        player.UserTransforms = userTransforms;
        player.UserSkeletons = userTransforms.Select(t => t?.GetComponent<SkeletonAnimation>()).ToArray();
        player.UserSprites = userTransforms.Select(t => t?.GetComponent<SpriteRenderer>()).ToArray();
        // Meshes are left null on objects that have a SkeletonAnimation, so a Spine object is not
        // driven a second time as a plain mesh.
        player.UserMeshes = userTransforms.Select(t => t?.GetComponent<SkeletonAnimation>() != null ? null : t?.GetComponent<MeshRenderer>()).ToArray();
        // In a separate two-for-one play, the player also gets the other object's skeleton: index
        // 1 for the first, index 0 for the second.
        if (user != null && user.Node.IsTwoForOne && isSeparate)
        {
            player.AnotherSkeleton = userObjects.Select(o => o.transform)
                .Select(t => t?.GetComponent<SkeletonAnimation>())
                .ElementAtOrDefault(isSecond ? 0 : 1);
        }

        // Centers come from the first transform alone unless the play is one-to-two, which needs a
        // center for each object.
        var calcUserTransforms = !isOneToTwo ? new []{player.UserTransforms?.FirstOrDefault()} : player.UserTransforms;
        var userCenters = CalcUserCenter(calcUserTransforms, isOneToTwo);
        // The int passed to GetLocation selects the origin offset, shifted by one for the second
        // object.
        player.GetLocation = (ActionEffectData.LocationType t, int i) => GetLocation(t, user, userCenters, userIndex, target, targetOffset, GetOriginOffset(user,isSecond,i), isOneToTwo, isSecond);

        player.FlipX = userIndex.IsEnemy;
        // Rotation used for flipped effects: 180 degrees about the (0,1,1) axis.
        player.FlipRotation = Quaternion.AngleAxis(180f, new Vector3(0,1,1));

        SetUpShadowAction(user, player, isOneToTwo, isSeparate, isSecond);

        player.MoveTargetColor = (to, time, targetType) => MoveTargetColor(to, time, targetType, user, userIndex, target);
        player.OnHit = (i, offset) => OnHit(data, i, offset);

        player.Play();
    }

    /// <summary>
    /// Example: with isSecond and index 0 this reads OriginOffsets[1]; a missing list or entry
    /// gives Vector3.zero.
    /// </summary>
    Vector3 GetOriginOffset(BattleUnit user, bool isSecond, int index) => user?.Node.OriginOffsets?.ElementAtOrDefault(isSecond ? index + 1 : index) ?? Vector3.zero;

    /// <summary>
    /// For a two-for-one user (unless one-to-two), a separate play reacts only to index 0, mapping
    /// it to shadow 1 for the second object, and a joint play forwards each index. Any other user
    /// changes the whole ShadowColor on index 0 only.
    /// </summary>
    void SetUpShadowAction(BattleUnit user, ActionEffectDataPlayer player, bool isOneToTwo, bool isSeparate, bool isSecond)
    {
        if (user == null) return;

        player.SetUserColor = (i, color) =>
        {
            if (user.Node.IsTwoForOne && !isOneToTwo)
            {
                if (isSeparate)
                {
                    if (i == 0) user.Node.SetSeparateShadowColor(isSecond ? i + 1 : i, color);
                    return;
                }

                user.Node.SetSeparateShadowColor(i, color);
                return;
            }

            if (i == 0) user.Node.ShadowColor = color;
        };
    }

    System.Collections.Generic.List<System.Action<float>> MakeColorLerpList(
        ActionEffectData.TargetType targetType,
        Color to,
        BattleUnitIndex userIndex,
        BattleUnit target)
    {
        var results = new System.Collections.Generic.List<System.Action<float>>();

        // Allies and enemies are taken relative to the user's side; for an enemy user the allies
        // are battle.Enemies.
        var units = userIndex.IsEnemy ? battle.Enemies : battle.Characters;
        var enemies = userIndex.IsEnemy ? battle.Characters : battle.Enemies;

        var targets =
            ActionEffectDataPlayerUtility
                .GetTargetList(
                    targetType: targetType,
                    user: battle.GetUnit(userIndex),
                    target: target,
                    allies: units,
                    enemies: enemies)
                .Where(unit => unit.IsAlive);

        // One lerp per living target, each reading and writing that unit's EffectColor toward the
        // color `to`.
        results.AddRange(targets.Select(unit => ActionEffectDataPlayerUtility.MakeColorLerp(
            getter: () => unit.EffectColor,
            setter: (Color color) => unit.EffectColor = color,
            to: to)));

        return results;
    }

    /// <summary>
    /// The background is tinted when the target type covers it. Unit colors then move by t/time
    /// each frame, with t advanced by the battle delta. Example: time 0.5 and delta 0.1 give
    /// progress 0, 0.2, 0.4, 0.6 and 0.8, then a final 1. If time is 0 or less the loop is skipped
    /// and the colors jump to the end.
    /// </summary>
    System.Collections.IEnumerator MoveTargetColor(
        Color to,
        float time,
        ActionEffectData.TargetType targetType,
        BattleUnit user,
        BattleUnitIndex userIndex,
        BattleUnit targetUnit)
    {
        if (ActionEffectDataPlayerUtility.IsTargetedBackground(targetType))
            battle.ChangeBackgroundColor(to, time);

        var changes = MakeColorLerpList(targetType, to, userIndex, targetUnit);

        for (float t = 0.0f; t < time; t += TimeNode.Battle.Delta)
        {
            float progress = t / time;

            changes.ForEach(lerp => lerp(progress));
            yield return null;
        }

        changes.ForEach(lerp => lerp(1f));
    }

    /// <summary>
    /// Called once per hit of the effect. Hits past result.LastStep return early without advancing
    /// hitIndex.
    /// </summary>
    void OnHit(ActionEffectData data, int hitEffectIndex, Vector3 offset)
    {
        if (hitIndex > result.LastStep)
        {
            return;
        }

        // Reactions whose sound already played on this hit; a later target with the same reaction
        // plays its effect muted.
        var appliedReaction = new System.Collections.Generic.List<BattleUnitReactions.Type>();


        var results = result.GetStepResults(hitIndex);

        var currentBattle = model.FindModel<BattleModel>();
        // At battle speeds above 3, every step result is applied on this hit instead of one step's
        // set.
        if (currentBattle.CurrentTurnBattleSpeed > 3) results = result.GetAllStepResults();

        foreach (var stepResult in results)
        {
            var target = stepResult.Unit;
            if (target == null) continue;

            // Death state is captured before the step is applied, so the code can tell a fresh
            // death from a unit that was already dead.
            var hpBefore = target.HP;
            var wasDead = target.IsDead;

            // The step is applied before any effects, so target.IsDead reflects this step.
            currentBattle.ApplyStepResult(stepResult);

            if (stepResult.IsPlayEffect())
            {
                if (stepResult.IsSuccess)
                {
                    var hitData = data?.GetHitNodeResource(hitEffectIndex)?.data;
                    if (hitData != null)
                        Play(hitData, target.Index, target.Node.Objects, target.BattleAttribute, target, offset, timer);
                    if (DefaultHitEffect != null)
                        Play(DefaultHitEffect, target.Index, target.Node.Objects, target.BattleAttribute, target, offset, timer);

                    var reaction = stepResult.Reaction;

                    // While skipping, reactions are reduced to what the skip flow needs, and the
                    // other reaction types pass through unchanged.
                    if (currentBattle.IsSkipping)
                    {
                        // A target that was already dead before this step gets no reaction.
                        if (wasDead)
                        {
                            reaction = BattleUnitReactions.Type.None;
                        }
                        else if (target.IsDead)
                        {
                            reaction = BattleUnitReactions.Type.Death; // 死亡時は死亡検知のためDeath再生
                            target.Wait(BattleUnit.WaitType.Stop);
                        }
                        else if (reaction == BattleUnitReactions.Type.None || reaction == BattleUnitReactions.Type.BigDamage || reaction == BattleUnitReactions.Type.Death)
                        {
                            reaction = reaction == BattleUnitReactions.Type.Death ? BattleUnitReactions.Type.Damage : reaction; // 致死攻撃であってもSkip中は生存判定とするためDamage再生させる
                        }
                    }

                    // Voice
                    switch (reaction)
                    {
                        // Damage picks one of the two small-damage voices with even odds.
                        case BattleUnitReactions.Type.Damage:
                            target.PlayVoice(RandomUtil.Bool(0.5f)
                                ? VoiceType.BATTLE_DAMAGE_SMALL_01
                                : VoiceType.BATTLE_DAMAGE_SMALL_02);
                            break;
                        case BattleUnitReactions.Type.BigDamage:
                            target.PlayVoice(VoiceType.BATTLE_DAMAGE_BIG);
                            break;
                        case BattleUnitReactions.Type.Death:
                            target.PlayVoice(VoiceType.BATTLE_DEATH);
                            break;
                    }

                    // If the target has no effect for this reaction, nothing plays and the
                    // reaction is not recorded as sounded.
                    var effect = target.Resource.Reactions.GetEffect(reaction);
                    if (effect != null)
                    {
                        if (effect.tree.Values.Any(v => v.Type == ActionEffectData.ValueType.Viberation))
                            target.Wait(BattleUnit.WaitType.Motion); // 振動が終わるまで次の攻撃を抑止する

                        var isAudioEnabled = appliedReaction.All(x => x != reaction);
                        // For a two-for-one target, None, BigDamage and Death play once per
                        // object, with the second play muted.
                        if (target.Node.IsTwoForOne && (reaction == BattleUnitReactions.Type.None || reaction == BattleUnitReactions.Type.BigDamage || reaction == BattleUnitReactions.Type.Death))
                        {
                            Play(target.Resource.Reactions.GetEffect(reaction), target.Index, target.Node.Objects,
                                target.BattleAttribute, target, offset, timer, isAudioEnabled,
                                new TwoForOneActionFlags(false, true, false));
                            Play(target.Resource.Reactions.GetEffect(reaction), target.Index, target.Node.Objects,
                                target.BattleAttribute, target, offset, timer, false,
                                new TwoForOneActionFlags(false, true, true));
                        }
                        else
                        {
                            // Other reactions play once; Heal on a two-for-one target spans both
                            // objects as one-to-two.
                            var isOneToTwo = target.Node.IsTwoForOne && reaction == BattleUnitReactions.Type.Heal;
                            Play(target.Resource.Reactions.GetEffect(reaction), target.Index, target.Node.Objects,
                                target.BattleAttribute, target, offset, timer, isAudioEnabled,
                                new TwoForOneActionFlags(isOneToTwo, false, false));
                        }

                        if (isAudioEnabled) appliedReaction.Add(reaction);
                    }

                    // 敵が死んだとき
                    if (target.Index.IsEnemy && reaction == BattleUnitReactions.Type.Death)
                    {
                        // 対象の敵以外全て死んでいたらドロップさせる
                        if (currentBattle.Enemies.Where(e => e != target).All(e => e.IsDead)) currentBattle.DropItem(target);
                    }
                }
                else
                {
                    // miss
                    var missData = data?.GetMissNodeResource(hitEffectIndex)?.data;
                    if (missData != null)
                        Play(missData, target.Index, target.Node.Objects, target.BattleAttribute, target, offset, timer);
                }
            }
        }

        // The counter advances only after every result for this hit has been processed.
        ++hitIndex;
    }

    Vector3 GetLocation(
        ActionEffectData.LocationType locType,
        BattleUnit user,
        Vector3[] userCenters,
        BattleUnitIndex userIndex,
        BattleUnit target,
        Vector3 offset,
        Vector3 originOffset,
        bool isOneToTwo,
        bool isSecond)
    {
        // Worked syncOrder spread for every type except Origin: 0 gives dx 0, 1 gives +0.4, 2
        // gives -0.4, 3 gives +0.8 and 4 gives -0.8, so simultaneous attackers fan out on
        // alternating sides.
        if (locType != ActionEffectData.LocationType.Origin)
        {
            var n = syncOrder;
            var dx = (n % 2 == 0) ? -0.4f * n / 2 : 0.4f * (1 + n / 2);
            offset += new Vector3(dx, 0, 0);
        }

        // Back location types are pushed 0.05 toward negative z.
        if (locType == ActionEffectData.LocationType.DotBack || locType == ActionEffectData.LocationType.RelativeBack)
        {
            offset += new Vector3(0, 0, -0.05f);
        }

        // The position comes from object 1 for the second play and object 0 otherwise. One-to-two
        // uses the combined position, and the second center when the node reports its origin
        // position.
        var userPosition = user == null ? Vector3.zero : user.Node.Position(isSecond ? 1 : 0);
        var userCenter = userCenters[0];
        if (isOneToTwo)
        {
            userPosition = user.Node.PositionConsiderMultiple(user);
            userCenter = user.Node.IsOriginPosition(user) ? userCenters[1] : userCenter;
        }

        // The field origin is used only for a non-negative index value; otherwise only
        // originOffset applies.
        var userOrigin = (userIndex.Value >= 0 ? battle.Field.GetOrigin(userIndex) : Vector3.zero) + originOffset;

        var targetPosition =
            target != null ? target.Node.PositionConsiderMultiple(target) : Vector3.zero;
        var targetCenter = target != null ? target.Node.LocalCenterConsiderMultiple(target) : Vector3.zero;
        // Group centers are swapped for enemy users, so "user group" always means the user's own
        // side.
        var userGroupCenter = userIndex.IsEnemy ? battle.Field.EnemyGroupCenter : battle.Field.GroupCenter;
        var targetGroupCenter = userIndex.IsEnemy ? battle.Field.GroupCenter : battle.Field.EnemyGroupCenter;
        var fieldCenter = battle.Field.Center;

        return ActionEffectDataPlayerUtility.GetLocation(
            locType: locType,
            origin: userOrigin,
            user: userPosition,
            userCenterOffset: userCenter,
            target: targetPosition,
            targetCenterOffset: targetCenter,
            groupCenter: userGroupCenter,
            enemyGroupCenter: targetGroupCenter,
            center: fieldCenter,
            offset: offset);
    }

}
}
