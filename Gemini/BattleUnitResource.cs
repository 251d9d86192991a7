/*
 * Loads and holds the art one battle unit needs: icon, stand image, battle sprite, Spine animation
 * prefabs, an idle motion and a set of damage reactions. LoadAsync is the only way to build one.
 * It runs LoadResourceAsync, which sets HasUnitResource, picks the reactions, then takes either
 * the unit-asset path (units, enemies, monsters with a resource unit id) or the monster-asset
 * path. Both paths check the cancellation token after their awaits. Any exception, cancellation
 * included, makes LoadAsync log and return null.
 */
using static Gemini.Config.ActionEffectConfig;
using Gemini.Resource;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Utility;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// バトルで使用するユニットのリソース
    /// </summary>
    public class BattleUnitResource
    {
        /// <summary>ユニットの画像</summary>
        public Sprite Image { get; private set; }

        /// <summary>ユニットの戦闘用画像</summary>
        public Sprite BattleImage { get; private set; }

        /// <summary>ユニットのアイコン画像</summary>
        public Sprite Icon { get; private set; }

        /// <summary>アニメーション付きのプレハブ配列</summary>
        public GameObject[] AnimationPrefabs { get; private set; }

        /// <summary>待機モーションの動作</summary>
        public ActionEffectData WaitAction { get; private set; }

        /// <summary>ダメージによるリアクションの情報</summary>
        public BattleUnitReactions Reactions { get; private set; }

        /// <summary>ユニットのリソースを持つかどうか</summary>
        public bool HasUnitResource { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        BattleUnitResource()
        {
        }

        /// <summary>
        /// リソースを読み込む
        /// </summary>
        public static async Task<BattleUnitResource> LoadAsync(BattleModel battle, StageUnitEntity entity, CancellationToken? token)
        {
            // Every failure during loading, including the OperationCanceledException from the
            // token checks, is caught here, so a null result means failed or cancelled and callers
            // never receive a partly loaded instance.
            try
            {
                var resource = new BattleUnitResource();
                await resource.LoadResourceAsync(battle, entity, token);
                return resource;
            }
            catch (Exception e)
            {
                GeLogger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// リソースを破棄する
        /// </summary>
        public void Release()
        {
            // Only asset references are cleared; Reactions and HasUnitResource keep their values,
            // so IsUnitResource and GetUnitResourceId answer as before after release.
            Image = null;
            BattleImage = null;
            Icon = null;
            AnimationPrefabs = null;
            WaitAction = null;
        }

        /// <summary>
        /// リソースを読み込む
        /// </summary>
        async Task LoadResourceAsync(BattleModel battle, StageUnitEntity Entity, CancellationToken? token)
        {
            // A monster with a ResourceUnitId is drawn with unit art, so it also gets the
            // character reactions, as do units and enemies; a monster without one gets the enemy reactions.
            HasUnitResource = Entity.ResourceUnitId.Value.HasValue;
            // IsUnitResource reads HasUnitResource for monsters, so the assignment above must run
            // first, or a monster with a resource unit id would get the enemy reactions.
            Reactions = IsUnitResource(Entity.UnitType) ? battle.Resource.CharacterReactions : battle.Resource.EnemyReactions;
            // Unit types other than these three load nothing, leaving every asset property null.
            switch (Entity.UnitType)
            {
                case UnitType.Unit:
                    // Player units pass false for loadImage, so their Image stays null; only
                    // enemies and unit-art monsters get a stand image on this path.
                    await LoadUnitResourceAsync(Entity.UnitId, Entity.Unit.VariationNumber, false, token);
                    break;
                case UnitType.Enemy:
                    // The enemy id is passed as the unit id, always with variation 0.
                    await LoadUnitResourceAsync(Entity.GetEnemy().EnemyId.Value, 0, true, token);
                    break;
                case UnitType.Monster:
                    if (HasUnitResource)
                    {
                        await LoadUnitResourceAsync(Entity.ResourceUnitId.Value.Value, 0, true, token);
                    }
                    else
                    {
                        var enemy = Entity.GetEnemy();
                        // Without a resource unit id the monster loads by its string resource id;
                        // the enemy id goes only to the stand image and battle sprite loaders.
                        await LoadMonsterResourceAsync(enemy.ResourceId, enemy.EnemyId.Value, enemy.IsSpineAnimationExist, enemy.StandAnimationResourceId, token);
                    }
                    break;
            }
        }

        /// <summary>
        /// ユニットリソースの種類か
        /// </summary>
        public bool IsUnitResource(GeServerAgent.Model.Entity.Define.UnitType unitType)
        {
            switch (unitType)
            {
                case GeServerAgent.Model.Entity.Define.UnitType.Unit:
                case GeServerAgent.Model.Entity.Define.UnitType.Enemy:
                    return true;
                case GeServerAgent.Model.Entity.Define.UnitType.Monster:
                    return HasUnitResource;
                default:
                    return false;
            }
        }

        /// <summary>
        /// ユニットリソースを取得する
        /// </summary>
        public long? GetUnitResourceId(StageUnitEntity Entity)
        {
            // Follows the same choice as LoadResourceAsync, e.g. a monster whose ResourceUnitId
            // holds 5001 returns 5001, while a monster without one, or any other unit type,
            // returns null.
            switch (Entity.UnitType)
            {
                case UnitType.Unit:
                    return Entity.UnitId;
                case UnitType.Enemy:
                    return Entity.GetEnemy().EnemyId.Value;
                case UnitType.Monster:
                    if (HasUnitResource)
                    {
                        return Entity.ResourceUnitId.Value.Value;
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// ユニットリソースを読み込む
        /// </summary>
        async Task LoadUnitResourceAsync(long unitId, int variationNo, bool loadImage, CancellationToken? token)
        {
            // 顔画像取得
            Icon = UnitFaceImageSetting.CreateInstance(unitId, variationNo).GetCachedSprite();

            // アニメーションPrefabを取得
            AnimationPrefabs = await SpineAnimationManager.Instance.LoadUnitAnimationsAsync(unitId, variationNo);

            // キャンセルチェック
            token?.ThrowIfCancellationRequested();

            // 待機モーション読込
            await LoadWaitActionAsync($"{unitId}/stand");

            // キャンセルチェック
            token?.ThrowIfCancellationRequested();

            // 立ち絵取得
            if (loadImage)
            {
                // The icon above comes synchronously from a cache, and the wait action path is
                // built as "{unitId}/stand", so unit 1001 reads "1001/stand". Cancellation is only
                // checked after each await, so a token already cancelled still lets the first load
                // run.
                Image = await UnitStandImageSetting.CreateInstance(unitId, variationNo).Load();

                // キャンセルチェック
                token?.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// モンスターリソースを読み込む
        /// </summary>
        async Task LoadMonsterResourceAsync(string resourceId, long monsterId, bool spineExists, string waitActionResourceId, CancellationToken? token)
        {
            // 立ち絵取得
            Image = await MonsterStandImageSetting.CreateInstance(resourceId, monsterId).Load();

            // キャンセルチェック
            token?.ThrowIfCancellationRequested();

            // 顔画像取得
            Icon = await MonsterFaceImageSetting.CreateInstance(resourceId).Load();

            // キャンセルチェック
            token?.ThrowIfCancellationRequested();

            // Spine素材
            if (spineExists)
            {
                // アニメーションデータを取得
                AnimationPrefabs = await SpineAnimationManager.Instance.LoadMonsterAnimationsAsync(resourceId);

                // キャンセルチェック
                token?.ThrowIfCancellationRequested();
            }
            else
            {
                // Spineがなければ戦闘画像がある
                BattleImage = await BattleMapResourceManager.Instance.LoadMonsterSprite(resourceId, monsterId);

                // キャンセルチェック
                token?.ThrowIfCancellationRequested();
            }

            // 待機モーション取得
            if (!string.IsNullOrEmpty(waitActionResourceId))
            {
                // With a null or empty id this is skipped and WaitAction stays null. Since Spine
                // prefabs and BattleImage are chosen exclusively above, this method sets exactly
                // one of AnimationPrefabs or BattleImage.
                await LoadWaitActionAsync(waitActionResourceId);

                // キャンセルチェック
                token?.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// 待機モーションを設定する
        /// </summary>
        async Task LoadWaitActionAsync(string resourceId)
        {
            // A motion that IsDefaultAnimation recognises as the bare stand setup is dropped,
            // leaving WaitAction null.
            WaitAction = await ActionEffectSetting.CreateInstance(resourceId, EffectType.General).Load(true);
            if (IsDefaultAnimation(WaitAction))
            {
                WaitAction = null;
            }
        }

        /// <summary>
        /// 固定アニメーションならtrue
        /// </summary>
        bool IsDefaultAnimation(ActionEffectData data)
        {
            if (data == null)
            {
                return false;
            }
            // Only trees of exactly two or three values can count as default: with two, a stand
            // entry is required and the other value is not checked; with three, a stand entry and
            // an End entry are required. E.g. {stand track 0 speed 1, End} gives true; a lone
            // stand value gives false.
            switch (data.tree.Values.Count())
            {
                case 2:
                    return HasStandValue(data);
                case 3:
                    return HasStandValue(data) && HasEndValue(data);
                default:
                    return false;
            }
        }

        /// <summary>
        /// 待機モーションのSpine_stand_0_1設定があるか
        /// </summary>
        bool HasStandValue(ActionEffectData data)
        {
            // All conditions must hold on the same value; speed is compared exactly with 1f, so
            // 1.5 makes the motion count as custom.
            return data.tree.Values.Any(v =>
                v.Type == ActionEffectData.ValueType.SpineAnimation &&
                v.SpineAnimation_Name == "stand" &&
                v.SpineAnimation_Track == 0 &&
                v.SpineAnimation_Speed == 1f &&
                !v.SpineAnimation_Range);
        }

        /// <summary>
        /// 待機モーションのEndValue設定があるか
        /// </summary>
        bool HasEndValue(ActionEffectData data)
        {
            // Any single End entry satisfies this, wherever it sits in the tree.
            return data.tree.Values.Any(v => v.Type == ActionEffectData.ValueType.End);
        }
    }
}
