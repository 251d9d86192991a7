/*
 * Plays one action effect by building an ActionEffectDataPlayer from the effect data and the user
 * transforms, then yielding each frame until playback stops. The constructor records the data,
 * transforms, origins and timer. PlayData copies the public settings (skeleton prefab, flip,
 * colour callbacks, offset scale) into the player and gives it a location callback that resolves
 * positions through GetLocation. PlayAsync wraps the Play coroutine so it can be awaited. Dispose
 * clears the data and transforms, after which PlayData returns without building a player.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GeServerAgent.Utility;
using Gemini.Config;
using Gemini.Resource.Cache;
using Spine.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.U2D;

namespace Gemini
{
  public class CommonActionPlayer : BaseActionPlayer
  {
    ActionEffectData data;
    Transform[] userTransforms;
    Vector3[] origins;
    ActionEffectDataPlayer player;

    public GameObject DefaultSkeletonPrefab { get; set; }
    // Spine スケーリング用パラメータ
    public float DefaultSkeletonPrefabScale { get; set; } = 1f;

    public Vector3 TargetOrigin { get; set; }
    public Vector3 TargetCenterOffset { get; set; }
    public Vector3 GroupCenter { get; set; }
    public Vector3 EnemyGroupCenter { get; set; }
    public Vector3 Center { get; set; }

    public Vector3 Offset { get; set; } = Vector3.zero;
    public float OffsetScale { get; set; } = 1f;

    public bool FlipX { get; set; }
    public Quaternion FlipRotation { get; set; } = Quaternion.Euler(0, 180, 0);

    public System.Action<int, Color> SetUserColor { get; set; }
    public System.Func<Color, float, ActionEffectData.TargetType, IEnumerator> MoveTargetColor { get; set; }
    public SkeletonAnimation AnotherSkeleton { get; set; }

    public CommonActionPlayer(SceneModel model, ActionEffectData data, Transform userTransform, Vector3 origin, TimeNode timer)
      : this(model, data, new[] { userTransform }, new[] { origin }, timer)
    {
    }

    /// <summary>
    /// The single-transform constructor forwards here with one-element arrays. origins[0] seeds
    /// TargetOrigin, GroupCenter and EnemyGroupCenter, so origins needs at least one element or
    /// this throws; callers may overwrite those properties before playing.
    /// </summary>
    public CommonActionPlayer(SceneModel model, ActionEffectData data, Transform[] userTransforms, Vector3[] origins, TimeNode timer)
    {
      this.model = model;
      this.data = data;
      this.userTransforms = userTransforms;
      this.origins = origins;
      this.timer = timer;

      this.TargetOrigin = origins[0];
      this.GroupCenter = origins[0];
      this.EnemyGroupCenter = origins[0];
    }

    /// <summary>
    /// Only data and userTransforms are cleared here; origins and the player reference are left as
    /// they are.
    /// </summary>
    public override void Dispose()
    {
      base.Dispose();

      data = null;
      userTransforms = null;
    }

    /// <summary>
    /// 必ず await しなければならない！
    /// await しなければスキル演出中にゲームを終了させた場合に演出用の GameObject が永続化する
    /// </summary>
    /// <returns></returns>
    public async Task PlayAsync()
    {
      // The cancellation token is not passed on, and Play always starts with isSecond false, so
      // origins[0] is the fallback user position.
      await Observable.FromCoroutine((CancellationToken token) => Play(false)).GetAwaiter();
    }

    public IEnumerator Play(bool isSecond = false)
    {
      // A failure in PlayData is logged and rethrown, which ends the coroutine and faults an
      // awaiting PlayAsync instead of entering the wait loop.
      try
      {
        PlayData(isSecond);
      }
      catch (System.Exception e)
      {
        GeLogger.Error(e);
        throw;
      }

      // IsPlaying comes from the base class; the loop yields one frame at a time until it turns
      // false.
      while (IsPlaying)
      {
        yield return null;
      }
    }

    void PlayData(bool isSecond = false)
    {
      if (this.data == null)
        return;

      // isSecond shifts every origin lookup by one: with isSecond true, origins[1] becomes the
      // fallback user position and effect index i reads origins[i + 1].
      int userIndex = (isSecond) ? 1 : 0;
      player = MakePlayer(true, DefaultSkeletonPrefab, DefaultSkeletonPrefabScale);
      player.Data = this.data;
      player.UserTransforms = this.userTransforms;
      player.UserSkeletons = this.userTransforms.Select(t => t?.GetComponent<SkeletonAnimation>()).ToArray();
      player.UserSprites = this.userTransforms.Select(t => t?.GetComponent<SpriteRenderer>()).ToArray();
      // A transform with a SkeletonAnimation gets null here, so it is listed as a skeleton and not
      // also as a plain mesh; a null transform yields null in all three arrays.
      player.UserMeshes = this.userTransforms.Select(t =>
      {
        if (t?.GetComponent<SkeletonAnimation>() != null)
          return null;
        return t?.GetComponent<MeshRenderer>();
      }).ToArray();
      player.SetUserColor = this.SetUserColor;
      player.AnotherSkeleton = this.AnotherSkeleton;
      player.MoveTargetColor = this.MoveTargetColor;
      player.FlipRotation = this.FlipRotation;
      // Only the first transform supplies the user position and centre for every location; later
      // transforms contribute only through their per-index origin.
      var userTransform = this.userTransforms?.FirstOrDefault();
      var userCenters = CalcUserCenter(new[] { userTransform }, false);
      // Example: with isSecond false and i = 2, origin is origins[2], and the user position is the
      // first transform's position or origins[0] if it is null. Past the end of origins,
      // ElementAtOrDefault gives Vector3.zero. The offset argument is always zero, and the public
      // Offset is added in GetLocation.
      player.GetLocation = (t, i) => GetLocation(t, (userTransform != null) ? userTransform.position : this.origins[userIndex], userCenters[0], this.origins.ElementAtOrDefault(i + userIndex), Vector3.zero);
      player.FlipX = this.FlipX;
      player.OffsetScale = this.OffsetScale;
      player.Play();
    }

    /// <summary>
    /// The lambda calls this on every lookup, so the target, group, enemy group and centre
    /// properties are read at call time, and changing them during playback moves later locations.
    /// this.Offset is added to whatever the utility returns.
    /// </summary>
    Vector3 GetLocation(ActionEffectData.LocationType locType, Vector3 user, Vector3 userCenter, Vector3 origin, Vector3 offset)
    {
      return this.Offset + ActionEffectDataPlayerUtility.GetLocation(
        locType, origin, user, userCenter, this.TargetOrigin, this.TargetCenterOffset, this.GroupCenter, this.EnemyGroupCenter, this.Center, offset);
    }
  }
}
