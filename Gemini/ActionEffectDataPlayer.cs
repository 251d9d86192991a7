/*
 * Plays an effect described as a node tree, driving all scene work through delegates supplied by
 * the host. Play counts the Hit and End nodes, then starts the children of the Start root. Each
 * node becomes a UniRx stream that waits the node's Delay. One frame later it starts the children
 * flagged Simultaneously. It then runs the node's one-shot action or coroutine, and when that
 * finishes it starts the remaining children. Objects created by nodes are kept in per-type
 * dictionaries keyed by node ID, while target IDs of zero or below index the host's user arrays.
 * Stop disposes every subscription, marks the player disposed and drops its delegates, so each
 * player runs once; MakePlayer clones the settings into a fresh player, which nested Action nodes
 * use.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Spine.Unity;
using Spine;
using UniRx;

namespace Gemini
{
	/// <summary>
	/// Holds per-run state: counters, created objects and subscriptions. A new instance is needed
	/// for each run because Stop leaves the player disposed.
	/// </summary>
	public class ActionEffectDataPlayer
	{
		// ファイル読込用
		public delegate ActionEffectData MakeActionFileFunc(string AssetPath);
		/// <summary>
		/// MakeAction calls this with the nested file's path first. When it is unset or returns
		/// null, the resource's data or the inline file is used instead.
		/// </summary>
		public MakeActionFileFunc MakeActionFile;

		// 反転フラグ 反転は必ず外側で対応
		public bool FlipX { get; set; } = false;
		// 左右反転時の回転角（3D演出用）
		public Quaternion FlipRotation { get; set; } = Quaternion.Euler(0, 180, 0);
		// オフセットへの拡大率（解像度対応用）
		public float OffsetScale { get; set; } = 1f;

		/// <summary>
		/// Set only by Stop. Once true, Play, Stop and PlayObservable all return immediately, so a
		/// stopped player cannot be restarted.
		/// </summary>
		public bool IsDisposed { get; private set; } = false;
		/// <summary>
		/// Compares the Hit nodes fired so far with the total counted in Play. For example, with
		/// three Hit nodes this becomes true on the third MakeHit. Before Play both counters are
		/// zero, so it reads true.
		/// </summary>
		public bool IsDoneLastHit { get { return hitCount >= totalHitCount; } }
		/// <summary>
		/// Set by PlayRoot only when a Start root exists, and cleared by Stop. Coroutine wait loops
		/// and a parent's MakeAction poll it to know when to finish.
		/// </summary>
		public bool IsPlaying { get; private set; }

		/// <summary>
		/// Stop sets this to null, which is why PlayRoot checks it between children.
		/// </summary>
		public ActionEffectData Data { get; set; }
		/// <summary>
		/// Target IDs of zero or below index this array and the three below by negation. ID 0 is
		/// element 0, ID -1 is element 1, and an out-of-range index yields null.
		/// </summary>
		public Transform[] UserTransforms { get; set; }
		public SkeletonAnimation[] UserSkeletons { get; set; }
		public SpriteRenderer[] UserSprites { get; set; }
		public MeshRenderer[] UserMeshes { get; set; }
		/// <summary>
		/// Receives the user index (the negated target ID) and the current color on every frame of
		/// a Color node whose target ID is zero or below.
		/// </summary>
		public Action<int, Color> SetUserColor { get; set; }
		public Action<GameObject, ActionEffectData.LayerType> SetLayer { get; set; }
		/// <summary>
		/// Used for Color nodes whose target type is not Node. The coroutine it returns becomes
		/// that node's stream, so the node's children wait for it.
		/// </summary>
		public Func<Color, float, ActionEffectData.TargetType, IEnumerator> MoveTargetColor { get; set; }
		/// <summary>
		/// Called by CalcLocation for location types it does not resolve from node transforms. It
		/// receives the type and a user index that is never negative.
		/// </summary>
		public Func<ActionEffectData.LocationType, int, Vector3> GetLocation { get; set; }
		/// <summary>
		/// Wait and Move advance their clocks by this value on each frame, so it must be set before
		/// any timed node runs. The host can slow or speed the effect through it.
		/// </summary>
		public Func<float> GetTimeDelta { get; set; }
		/// <summary>
		/// Called by Speed nodes with the node's speed value.
		/// </summary>
		public Action<float> SetTimeScale { get; set; }
		/// <summary>
		/// The onFinish callback is the only signal MakeParticleSystem has that the effect ended.
		/// Until it fires, the node stays busy while the player is playing.
		/// </summary>
		public delegate ParticleSystem PlayPsFunc(ParticleSystem prefab, string assetPath,
													   Vector3 localPosition, Transform parent, string boneName,
													   ActionEffectData.LayerType layer, float speed, bool overlay, Action onFinish);
		/// <summary>
		/// Must be set whenever particle nodes are enabled, because MakeParticleSystem invokes it
		/// without a null check.
		/// </summary>
		public PlayPsFunc PlayParticleSystem { get; set; }
		public delegate SpriteRenderer MakeSpriteRendererFunc(Sprite sprite, string assetPath,
																   Vector3 localPosition, Transform parent, ActionEffectData.LayerType layer, ActionEffectData.AlphaCompositingType alphaCompositing);
		public MakeSpriteRendererFunc MakeSpriteRenderer { get; set; }
		public delegate MeshRenderer MakeMeshRendererFunc(GameObject prefab, string assetPath,
															  Vector3 localPosition, Transform parent, ActionEffectData.LayerType layer);
		public MakeMeshRendererFunc MakeMeshRenderer { get; set; }
		public delegate SkeletonAnimation MakeSkeletonAnimationFunc(GameObject prefab, string assetPath,
																		 Vector3 localPosition, Transform parent, ActionEffectData.LayerType layer);
		public MakeSkeletonAnimationFunc MakeSkeletonAnimation { get; set; }
		public delegate TrailCurve MakeTrailCurveFunc(Texture2D texture, string headBoneName, Vector3 headOffset, string tailBoneName, Vector3 tailOffset,
														   Color color, ActionEffectData.AlphaCompositingType alpha, float lifeTime, float speed, ActionEffectData.LayerType layer);
		public MakeTrailCurveFunc MakeTrailCurve { get; set; }
		public delegate void PlayQuadMeshLoopFunc(QuadMeshLoopData data, GameObject target, float speed);
		public PlayQuadMeshLoopFunc PlayQuadMeshLoop { get; set; }
		public delegate void PlayAudioClipFunc(AudioClip clip, string AssetPath, float volume,
													System.Action<float, float> OnUpdate, System.Action OnCompleted);
		/// <summary>
		/// OnUpdate receives (time, length) and OnCompleted ends the wait. MakeSe and MakeVoice
		/// keep their node busy until either one reports completion.
		/// </summary>
		public PlayAudioClipFunc PlaySe { get; set; }
		public PlayAudioClipFunc PlayVoice { get; set; }
		public delegate void PlayDefaultHitSeFunc(float volume,
													   System.Action<float, float> OnUpdate, System.Action OnCompleted);
		public PlayDefaultHitSeFunc PlayDefaultHitSe { get; set; }
		/// <summary> トリガーSE再生処理 </summary>
		public delegate void PlayTriggerSeFunc(float volume,
													System.Action<float, float> OnUpdate, System.Action OnCompleted);
		/// <summary> トリガーSE再生処理 </summary>
		public PlayTriggerSeFunc PlayTriggerSe { get; set; }

		/// <summary>
		/// The dictionaries from here through trDict map a creating node's ID to the object it
		/// made, so later nodes can target that object by positive ID. GetTransform searches them
		/// in the order particle, sprite, mesh, skeleton.
		/// </summary>
		Dictionary<int, ParticleSystem> psDict = new Dictionary<int, ParticleSystem>();
		Dictionary<int, SpriteRenderer> spDict = new Dictionary<int, SpriteRenderer>();
		Dictionary<int, MeshRenderer> msDict = new Dictionary<int, MeshRenderer>();
		Dictionary<int, SkeletonAnimation> skDict = new Dictionary<int, SkeletonAnimation>();
		Dictionary<int, TrailCurve> trDict = new Dictionary<int, TrailCurve>();
		/// <summary>
		/// Each entry is {targetId, track, count}. Every SpineAnimation node started on the same
		/// target and track raises the count, so an older node on that pair sees a mismatch and
		/// stops waiting.
		/// </summary>
		List<int[]> trackCounts = new List<int[]>();
		/// <summary>
		/// Holds the remaining jumps per GoTo node ID, seeded from GoTo_Count the first time that
		/// node is reached.
		/// </summary>
		Dictionary<int, int> gotoCount = new Dictionary<int, int>();
		/// <summary>
		/// Collects every node subscription and every nested player. Disposing it in Stop ends all
		/// running streams and nested players at once.
		/// </summary>
		CompositeDisposable disposables = new CompositeDisposable();
		/// <summary>
		/// hitCount and endCount are raised by MakeHit and MakeEnd, and are compared with the
		/// totals that Play takes from the data.
		/// </summary>
		int hitCount;
		int totalHitCount;
		int endCount;
		int totalEndCount;

		/// <summary> アクションエフェクトの初期カラー（撃破時は要暗くする） </summary>
		public Color InitialColor { get; set; } = Color.white;

		/// <summary>
		/// When false, ParticleSystem nodes finish at once without creating anything.
		/// </summary>
		public bool IsEnabledParticleSystem { get; set; } = true;
		/// <summary>
		/// Receives the Hit node's index and its offset, with the offset flipped and scaled like
		/// any world-based offset.
		/// </summary>
		public Action<int, Vector3> OnHit { get; set; }
		public Action OnEnd { get; set; }
		public Action<System.Exception> OnError { get; set; }
		/// <summary>
		/// When set, a SpineAnimation node playing "stand" is time-aligned to this skeleton's track
		/// 0 if that track is also playing "stand".
		/// </summary>
		public SkeletonAnimation AnotherSkeleton { get; set; }

		/// <summary>
		/// 同じ設定のプレイヤーを作成する。
		/// </summary>
		/// <param name="data">エフェクトデータ</param>
		/// <returns>新規プレイヤー</returns>
		public ActionEffectDataPlayer MakePlayer(ActionEffectData data)
		{
			// Copies every delegate and setting but none of the counters, dictionaries or
			// subscriptions. Because OnHit, OnEnd and OnError are copied too, the new player's
			// Hit, End and error events reach the same callbacks.
			return new ActionEffectDataPlayer()
			{
				Data = data,
				UserTransforms = UserTransforms,
				UserSkeletons = UserSkeletons,
				UserSprites = UserSprites,
				UserMeshes = UserMeshes,
				SetUserColor = SetUserColor,
				SetLayer = SetLayer,
				MakeSkeletonAnimation = MakeSkeletonAnimation,
				MakeActionFile = MakeActionFile,
				InitialColor = InitialColor,
				MoveTargetColor = MoveTargetColor,
				GetLocation = GetLocation,
				GetTimeDelta = GetTimeDelta,
				SetTimeScale = SetTimeScale,
				PlayParticleSystem = PlayParticleSystem,
				MakeSpriteRenderer = MakeSpriteRenderer,
				MakeMeshRenderer = MakeMeshRenderer,
				MakeTrailCurve = MakeTrailCurve,
				PlayQuadMeshLoop = PlayQuadMeshLoop,
				PlaySe = PlaySe,
				PlayVoice = PlayVoice,
				PlayDefaultHitSe = PlayDefaultHitSe,
				PlayTriggerSe = PlayTriggerSe,
				OnHit = OnHit,
				OnEnd = OnEnd,
				OnError = OnError,
				FlipX = FlipX,
				FlipRotation = FlipRotation,
				OffsetScale = OffsetScale,
				IsEnabledParticleSystem = IsEnabledParticleSystem,
				AnotherSkeleton = AnotherSkeleton,
			};
		}

		/// <summary>
		/// Every stream's error handler lands here. The whole player is stopped before the error is
		/// reported, and OnError survives because Stop does not clear it.
		/// </summary>
		void CatchError(System.Exception e)
		{
			Stop();
			OnError?.Invoke(e);
		}

		/// <summary>
		/// Inside this class the name Exception refers to this nested type, so signatures that
		/// accept any exception spell out System.Exception.
		/// </summary>
		class Exception : System.Exception
		{
			public Exception(string message) : base(message) { }
		}

		Exception MakeError(ActionEffectData.Value value, string message)
		{
			// Prefixes the message with the failing node's ID and type so the error can be traced
			// to the node in the data.
			return new Exception($"ノード(ID={value.ID} {value.Type})でエラーが発生しました。\n{message}");
		}

		#region トラックカウンター関連
		/// <summary>
		/// Linear search over trackCounts. Returns 0 for a target and track pair that has never
		/// started an animation.
		/// </summary>
		int GetTrackCount(int targetId, int track)
		{
			var item = trackCounts.FirstOrDefault(x => x[0] == targetId && x[1] == track);
			if (item != null) { return item[2]; }
			return 0;
		}
		/// <summary>
		/// Returns 1 the first time a pair is seen, then 2, 3 and so on. Each SpineAnimation node
		/// keeps the value it received and compares it with the current one.
		/// </summary>
		int NewTrackCount(int targetId, int track)
		{
			var item = trackCounts.FirstOrDefault(x => x[0] == targetId && x[1] == track);
			if (item == null)
			{
				trackCounts.Add(new int[] { targetId, track, 1 });
				return 1;
			}
			else
			{
				return ++item[2];
			}
		}
		#endregion

		#region TransformGet系配置
		/// <summary> オフセットを計算 </summary>
		Vector3 GetOffset(ActionEffectData.LocationType type, Vector3 offset, Vector3 radius)
		{
			// Mirrors x only for world-based locations, because local offsets sit under a parent
			// that is flipped separately. For example, with offset (2,1,0), zero radius, FlipX
			// set, type Node and OffsetScale 1.5, the result is (-3,1.5,0). The random jitter lies
			// inside an ellipsoid with the given radii and is drawn anew on every call.
			bool flip = type != ActionEffectData.LocationType.NodeLocal && type != ActionEffectData.LocationType.UserLocal && type != ActionEffectData.LocationType.CharacterLocal && FlipX;
			return OffsetScale * (new Vector3(flip ? -offset.x : offset.x, offset.y, offset.z) + Vector3.Scale(UnityEngine.Random.insideUnitSphere, radius));
		}
		/// <summary> Transform取得系 </summary>
		Transform GetTransform(int targetId)
		{
			// TargetIDが0以下なら、UserTransformsから取得する
			if (targetId <= 0)
			{
				// ID -2 reads element 2. A null array or a missing index gives null.
				return UserTransforms?.ElementAtOrDefault(-targetId);
			}
			// Positive IDs are looked up in each dictionary in turn. Entries whose object has been
			// destroyed fail the Unity null check and are skipped.
			ParticleSystem ps;
			if (psDict.TryGetValue(targetId, out ps) && ps != null) { return ps.transform; }
			SpriteRenderer sp;
			if (spDict.TryGetValue(targetId, out sp) && sp != null) { return sp.transform; }
			MeshRenderer ms;
			if (msDict.TryGetValue(targetId, out ms) && ms != null) { return ms.transform; }
			SkeletonAnimation sk;
			if (skDict.TryGetValue(targetId, out sk) && sk != null) { return sk.transform; }
			return null;
		}
		/// <summary>
		/// Node and Character locations add the offset to the node's world position, or use the
		/// offset alone when the node is missing. The local types return only the offset, to be
		/// used under the parent from GetParent. Every other type asks the host, passing index
		/// Max(-targetId, 0), so target -1 gives index 1 and any positive target gives 0.
		/// </summary>
		Vector3 CalcLocation(ActionEffectData.LocationType type, Vector3 offset, Vector3 offsetRadius, int LocationNodeId, int targetId)
		{
			offset = GetOffset(type, offset, offsetRadius);
			if (type == ActionEffectData.LocationType.Node || type == ActionEffectData.LocationType.Character)
			{
				var transform = GetTransform(LocationNodeId);
				return transform != null ? transform.transform.position + offset : offset;
			}
			else if (type == ActionEffectData.LocationType.NodeLocal || type == ActionEffectData.LocationType.CharacterLocal)
			{
				return offset;
			}
			int tid = Mathf.Max(-targetId, 0);
			return GetLocation(type, tid) + offset;
		}
		/// <summary>
		/// UserLocal parents to user transform 0, and NodeLocal and CharacterLocal parent to the
		/// location node. Every other type returns null, meaning the object is not parented.
		/// </summary>
		Transform GetParent(ActionEffectData.LocationType type, int LocationNodeId = -1)
		{
			if (type == ActionEffectData.LocationType.UserLocal)
			{
				return GetTransform(0);
			}
			else if (type == ActionEffectData.LocationType.NodeLocal || type == ActionEffectData.LocationType.CharacterLocal)
			{
				return GetTransform(LocationNodeId);
			}
			return null;
		}
		/// <summary>
		/// IDs of zero or below index UserSkeletons, and positive IDs look in skDict. A missing
		/// entry returns null rather than throwing.
		/// </summary>
		SkeletonAnimation GetSkeleton(int id)
		{
			if (id <= 0)
			{
				return UserSkeletons?.ElementAtOrDefault(-id);
			}
			SkeletonAnimation sk;
			skDict.TryGetValue(id, out sk);
			return sk;
		}
		MeshRenderer GetMesh(int id)
		{
			if (id <= 0)
			{
				return UserMeshes?.ElementAtOrDefault(-id);
			}
			MeshRenderer ms;
			msDict.TryGetValue(id, out ms);
			return ms;
		}
		SpriteRenderer GetSprite(int id)
		{
			if (id <= 0)
			{
				return UserSprites?.ElementAtOrDefault(-id);
			}
			SpriteRenderer sp;
			spDict.TryGetValue(id, out sp);
			return sp;
		}
		/// <summary>
		/// There is no user particle array, so any ID of zero or below yields null.
		/// </summary>
		ParticleSystem GetParticle(int id)
		{
			if (id <= 0)
			{
				return null;
			}
			ParticleSystem ps;
			psDict.TryGetValue(id, out ps);
			return ps;
		}
		#endregion

		#region カーブ用関数
		/// <summary>
		/// Returns a curve from progress 0..1 to eased progress, with 0 and 1 fixed. EaseIn with
		/// level 2 gives 0.25 at s=0.5. The sign factor in EaseOut keeps the (s-1)^level term
		/// subtracting for any level, so level 2 gives 0.75 and level 3 gives 0.875 at s=0.5.
		/// EaseInOut with level 2 gives 0.125 at s=0.25 and 0.875 at s=0.75.
		/// </summary>
		System.Func<float, float> MakeEasing(ActionEffectData.EasingType type, int level)
		{
			switch (type)
			{
				// 下りの衝撃
				case ActionEffectData.EasingType.EaseIn:
					return (s) => Mathf.Pow(s, level);
				// 上りの衝撃
				case ActionEffectData.EasingType.EaseOut:
					return (s) => 1 + (level % 2 == 0 ? -1 : 1) * Mathf.Pow(s - 1, level);
				// 上りと下りで衝撃
				case ActionEffectData.EasingType.EaseInOut:
					return (s) => s < 0.5 ?
						Mathf.Pow(2, level - 1) * Mathf.Pow(s, level) :
						(1 + (level % 2 == 0 ? -1 : 1) * Mathf.Pow(2, level - 1) * Mathf.Pow(s - 1, level));
				// 等速
				default:
					return (s) => s;
			}
		}
		#endregion

		#region パーティクルの色設定変更（パーティクル生成時に設定）
		/// <summary>
		/// Tints the start color of this system and every child, inactive ones included. Every
		/// field of the MinMaxGradient is multiplied, so whichever mode is active gets tinted. The
		/// struct is assigned back to main.startColor because the local variable is only a copy.
		/// </summary>
		void Multiple(ParticleSystem ps, Color color)
		{
			foreach (var p in ps.GetComponentsInChildren<ParticleSystem>(true))
			{
				var main = p.main;
				var startColor = main.startColor;
				startColor.color *= color;
				startColor.colorMin *= color;
				startColor.colorMax *= color;
				if (startColor.gradient != null)
				{
					Multiple(startColor.gradient, color);
				}
				if (startColor.gradientMin != null)
				{
					Multiple(startColor.gradientMin, color);
				}
				if (startColor.gradientMax != null)
				{
					Multiple(startColor.gradientMax, color);
				}
				main.startColor = startColor;
			}
		}
		/// <summary>
		/// Scales the color keys by the full color and the alpha keys by color.a alone, since a
		/// Gradient stores alpha separately.
		/// </summary>
		void Multiple(Gradient g, Color color)
		{
			var colorKeys = g.colorKeys;
			for (int i = 0; i < colorKeys.Length; i++)
			{
				// Unity returns copies of colorKeys and alphaKeys, so the changed arrays are
				// written back with SetKeys.
				colorKeys[i].color *= color;
			}
			var alphaKeys = g.alphaKeys;
			for (int i = 0; i < alphaKeys.Length; i++)
			{
				alphaKeys[i].alpha *= color.a;
			}
			g.SetKeys(colorKeys, alphaKeys);
		}
		#endregion

		#region 準備・開始・終了処理（Play, Stop)
		// アクションエフェクト再生
		public void Play()
		{
			// Ignored while disposed or already playing. If the data has no Start root, IsPlaying
			// stays false and nothing starts.
			if (IsDisposed) { return; }
			if (IsPlaying) { return; }
			hitCount = 0;
			// The totals are taken before any node runs, so MakeHit and MakeEnd can compare
			// against them from the first node on.
			totalHitCount = Data.CountValue(ActionEffectData.ValueType.Hit);
			endCount = 0;
			totalEndCount = Data.CountValue(ActionEffectData.ValueType.End);
			PlayRoot(ActionEffectData.ValueType.Start);
		}

		// アクションエフェクト終了
		public void Stop(bool callOnEnd = false)
		{
			// The IsDisposed guard makes repeated calls harmless, including one from MakeEnd
			// followed by one from a nested player's disposal.
			if (IsDisposed) { return; }
			// Ends all pending delays, running coroutines and nested players before the delegates
			// they use are dropped below.
			disposables.Dispose();
			IsDisposed = true;
			psDict.Clear();
			spDict.Clear();
			skDict.Clear();
			trDict.Clear();
			IsPlaying = false;
			Data = null;
			UserTransforms = null;
			UserSkeletons = null;
			UserSprites = null;
			UserMeshes = null;
			SetUserColor = null;
			SetLayer = null;
			MoveTargetColor = null;
			GetLocation = null;
			GetTimeDelta = null;
			SetTimeScale = null;
			PlayParticleSystem = null;
			MakeSpriteRenderer = null;
			MakeMeshRenderer = null;
			MakeSkeletonAnimation = null;
			MakeTrailCurve = null;
			PlayQuadMeshLoop = null;
			PlaySe = null;
			PlayVoice = null;
			PlayDefaultHitSe = null;
			PlayTriggerSe = null;
			MakeActionFile = null;
			OnHit = null;
			// OnEnd is invoked only after everything else is cleared, so the callback sees a
			// player that has already stopped. OnError is deliberately kept.
			if (callOnEnd) { OnEnd?.Invoke(); }
			OnEnd = null;
		}
		#endregion

		#region ツリー再生 PlayRoot, PlayObservable, PlayChildren
		/// <summary> Rootノードを再生 </summary>
		void PlayRoot(ActionEffectData.ValueType rootType)
		{
			// IsPlaying must be set before starting the children, because PlayObservable returns
			// early unless it is true.
			var rootNode = Data.FindRoot(rootType);
			if (rootNode != null)
			{
				IsPlaying = true;
				foreach (var childId in rootNode.Children)
				{
					if (Data == null) { return; } // DestroyAllで外したらここ
					PlayObservable(Data.tree[childId]);
				}
			}
		}
		/// <summary> ストリーム化して再生 </summary>
		void PlayObservable(ISerializableTreeNode node)
		{
			// Observable.Return is cold, so each Subscribe below runs its own copy of the delay.
			// The simultaneous children and this node's own work therefore wait independently for
			// the same Delay.
			if (IsDisposed || !IsPlaying) { return; }
			var value = Data.tree.GetValue(node);
			IObservable<Unit> stream = Observable.Return(Unit.Default);
			if (value.Delay > 0)
			{
				stream = stream
					.SelectMany(_ => Wait(value.Delay));
			}
			// Simultaneous children start one frame after the delay, without waiting for this
			// node's own work, so they overlap it.
			stream.DelayFrame(1)
				.Subscribe(_ => PlayChild(node, true), CatchError)
				.AddTo(disposables);
			IObservable<Unit> mainStream;
			// GoTo(ノードID)でジャンプ
			if (value.Type == ActionEffectData.ValueType.GoTo)
			{
				var targetNode = Data.FindNode(value.GoTo_NodeID);
				if (targetNode != null)
				{
					int count;
					if (!gotoCount.TryGetValue(value.ID, out count))
					{
						gotoCount[value.ID] = count = value.GoTo_Count;
					}
					if (count > 0 || value.GoTo_Loop)
					{
						gotoCount[value.ID]--;
						stream.Subscribe(_ => PlayObservable(targetNode), CatchError)
							.AddTo(disposables);
						return;
					}
				}
				else
				{
					// A missing jump target stops the whole player through CatchError.
					CatchError(MakeError(value, $"ジャンプ先のノードが存在しません"));
					return;
				}
			}
			// exeノード
			var exe = MakeNodeExe(value);
			// streamノード
			mainStream = MakeNodeStream(value);
			// Order after the delay: the one-shot action runs first, then the coroutine is
			// subscribed. The later children start only when that coroutine completes. An
			// exception from either ends in CatchError.
			if (exe != null)
			{
				stream = stream.Do(_ => exe());
			}
			if (mainStream != null)
			{
				stream = stream.SelectMany(mainStream);
			}
			stream.Subscribe(_ => PlayChild(node, false), CatchError)
				.AddTo(disposables);
		}
		/// <summary> nodeの子ノードを再生 </summary>
		/// <param name="simultaneously">trueだと「同時に実行する設定がtrueの行動」を対象とする</param>
		void PlayChild(ISerializableTreeNode node, bool simultaneously)
		{
			// Starts only the children whose Simultaneously flag matches. The IsDisposed check
			// matters because a child started here may run an End node at once and stop the
			// player, leaving Data null.
			if (node == null) { return; }
			foreach (var childId in node.Children)
			{
				if (IsDisposed) { return; }
				var childNode = Data.tree[childId];
				var value = Data.GetValue(childNode);
				if (value.Simultaneously == simultaneously)
				{
					PlayObservable(childNode);
				}
			}
		}
		#endregion

		#region ノード生成関数 MakeNodeExe, MakeNodeStream
		// 一度だけ実行する
		Action MakeNodeExe(ActionEffectData.Value value)
		{
			// Node types whose work completes immediately. Returns null for types handled by
			// MakeNodeStream or by nothing.
			switch (value.Type)
			{
				case ActionEffectData.ValueType.Delay:
					return () => MakeDelay(value);
				case ActionEffectData.ValueType.Speed:
					return () => MakeSpeed(value);
				case ActionEffectData.ValueType.Flip:
					return () => MakeFlip(value);
				case ActionEffectData.ValueType.Layer:
					return () => MakeLayer(value);
				case ActionEffectData.ValueType.SpineAnimationStop:
					return () => MakeSpineAnimationStop(value);
				case ActionEffectData.ValueType.ParticleSystemStop:
					return () => MakeParticleSystemStop(value);
				case ActionEffectData.ValueType.Trail:
					return () => MakeTrail(value);
				case ActionEffectData.ValueType.TrailEnable:
					return () => MakeTrailEnable(value);
				case ActionEffectData.ValueType.Hit:
					return () => MakeHit(value);
				case ActionEffectData.ValueType.End:
					return () => MakeEnd(value);
				default:
					return null;
			}
		}
		// 経過処理
		IObservable<Unit> MakeNodeStream(ActionEffectData.Value value)
		{
			// FromCoroutine creates the coroutine only on subscription, so target lookups inside
			// each Make method happen when the node actually runs, after its delay. Returns null
			// for types with no ongoing work.
			switch (value.Type)
			{
				case ActionEffectData.ValueType.Move:
					return Observable.FromCoroutine(_ => MakeMove(value));
				case ActionEffectData.ValueType.Rotate:
					return Observable.FromCoroutine(_ => MakeRotate(value));
				case ActionEffectData.ValueType.Scale:
					return Observable.FromCoroutine(_ => MakeScale(value));
				case ActionEffectData.ValueType.Jump:
					return Observable.FromCoroutine(_ => MakeJump(value));
				case ActionEffectData.ValueType.Quake:
					return Observable.FromCoroutine(_ => MakeQuake(value));
				case ActionEffectData.ValueType.Color:
					return Observable.FromCoroutine(_ => MakeColor(value));
				case ActionEffectData.ValueType.Se:
					return Observable.FromCoroutine(_ => MakeSe(value));
				case ActionEffectData.ValueType.Voice:
					return Observable.FromCoroutine(_ => MakeVoice(value));
				case ActionEffectData.ValueType.DefaultHitSe:
					return Observable.FromCoroutine(_ => MakeDefaultHitSe(value));
				case ActionEffectData.ValueType.TriggerSe:
					return Observable.FromCoroutine(_ => MakeTriggerSe(value));
				case ActionEffectData.ValueType.SpineAnimation:
					return Observable.FromCoroutine(_ => MakeSpineAnimation(value));
				case ActionEffectData.ValueType.ParticleSystem:
					return Observable.FromCoroutine(_ => MakeParticleSystem(value));
				case ActionEffectData.ValueType.Sprite:
					return Observable.FromCoroutine(_ => MakeSprite(value));
				case ActionEffectData.ValueType.Mesh:
					return Observable.FromCoroutine(_ => MakeMesh(value));
				case ActionEffectData.ValueType.SpineSkeleton:
					return Observable.FromCoroutine(_ => MakeSpineSkeleton(value));
				case ActionEffectData.ValueType.Action:
					return Observable.FromCoroutine(_ => MakeAction(value));
				case ActionEffectData.ValueType.QuadMeshLoop:
					return Observable.FromCoroutine(_ => MakeQuadMeshLoop(value));
				default:
					return null;
			}
		}
		#endregion

		#region ノード数データ
		/// <summary>
		/// Finishes without yielding. Used wherever a node has nothing to wait for, so its children
		/// start right after it.
		/// </summary>
		IEnumerator nullCoroutine() { yield break; }
		#endregion

		#region ノード処理データ

		/// <summary>
		/// Yields before adding time, so any positive delay takes at least one frame. With delay
		/// 0.1 and frames of 0.033, the time reaches 0.033, 0.066, 0.099 and then 0.132, ending
		/// after four frames.
		/// </summary>
		IEnumerator Wait(float delay)
		{
			float t = 0;
			while (t < delay)
			{
				yield return null;
				t += GetTimeDelta();
			}
		}

		/// <summary>
		/// Applies curve(t/time) each frame, then exactly curve(1), so the final value is exact
		/// however the frames fall. A time of zero or less skips the loop and applies only the end
		/// value.
		/// </summary>
		IEnumerator Move<T>(Action<T> set, Func<float, T> curve, float time)
		{
			float t = 0;
			while (t < time)
			{
				set(curve(t / time));
				yield return null;
				t += GetTimeDelta();
			}
			set(curve(1));
		}

		void MakeDelay(ActionEffectData.Value value)
		{
		}

		void MakeSpeed(ActionEffectData.Value value)
		{
			SetTimeScale(value.Speed_Speed);
		}

		/// <summary>
		/// The errors thrown here surface as stream errors and stop the player. The node waits
		/// while the player is playing, no newer node has claimed this target and track, the entry
		/// is still current on the track, and the animation loops or is incomplete. A looping
		/// animation therefore holds the node until it is replaced or stopped.
		/// </summary>
		IEnumerator MakeSpineAnimation(ActionEffectData.Value value)
		{
			var skeleton = GetSkeleton(value.SpineAnimation_TargetID);
			if (skeleton == null) { throw MakeError(value, "スケルトンアニメーションが取得できません"); }
			var animation = skeleton.state.Data.SkeletonData.FindAnimation(value.SpineAnimation_Name);
			if (animation == null) { throw MakeError(value, $"アニメーション({value.SpineAnimation_Name})が存在しません"); }
			var track = skeleton.state.SetAnimation(value.SpineAnimation_Track, animation, value.SpineAnimation_Loop);
			// Aligns this "stand" with the other skeleton's "stand". For example, if the other is
			// at 0.8 and this one at 0, the skeleton is advanced by 0.8 divided by its timeScale.
			if (AnotherSkeleton != null && value.SpineAnimation_Name == "stand")
			{
				var other = AnotherSkeleton.state.GetCurrent(0);
				if (other?.Animation?.Name == "stand")
				{
					float otherTime = other.AnimationTime;
					float myTime = track.AnimationTime;
					float diff = otherTime - myTime;
					float start = myTime + diff < 0 ? 0 : diff;
					skeleton.Update(start / skeleton.timeScale);
				}
			}
			// AnimationEnd is written only when positive, so an end of zero keeps the clip's own
			// end.
			track.TimeScale = value.SpineAnimation_Speed;
			if (value.SpineAnimation_Range)
			{
				track.AnimationStart = value.SpineAnimation_Start;
				if (value.SpineAnimation_End > 0)
				{
					track.AnimationEnd = value.SpineAnimation_End;
				}
			}
			// Claims the newest count for this target and track, which tells any earlier node on
			// the same pair to stop waiting.
			int trackCount = NewTrackCount(value.SpineAnimation_TargetID, value.SpineAnimation_Track);
			while (IsPlaying &&
				trackCount == GetTrackCount(value.SpineAnimation_TargetID, value.SpineAnimation_Track) &&
				skeleton.state.GetCurrent(value.SpineAnimation_Track) == track &&
				(value.SpineAnimation_Loop || track.IsComplete == false))
			{
				yield return null;
			}
		}
		/// <summary>
		/// Mixes the track out to empty over the mix duration. The track's current entry changes as
		/// a result, which ends a SpineAnimation node waiting on that track.
		/// </summary>
		void MakeSpineAnimationStop(ActionEffectData.Value value)
		{
			var skeleton = GetSkeleton(value.SpineAnimationStop_TargetID);
			if (skeleton == null) { throw MakeError(value, "スケルトンアニメーションが取得できません"); }
			skeleton.state.SetEmptyAnimation(value.SpineAnimationStop_Track, value.SpineAnimationStop_MixDuration);
		}

		/// <summary>
		/// Not an iterator, so the target lookups run when FromCoroutine calls it. Node targets are
		/// tried in the order skeleton, sprite, mesh, particle, and the first one found is tweened
		/// from its current color to Color_Color over Color_Length. User targets are also forwarded
		/// to SetUserColor each frame.
		/// </summary>
		IEnumerator MakeColor(ActionEffectData.Value value)
		{
			if (value.Color_TargetType != ActionEffectData.TargetType.Node)
			{
				if (MoveTargetColor != null)
				{
					return MoveTargetColor?.Invoke(value.Color_Color, value.Color_Length, value.Color_TargetType);
				}
				return nullCoroutine();
			}
			Action<Color> setUserColor = null;
			if (SetUserColor != null && value.Color_TargetID <= 0)
			{
				setUserColor = (color) => SetUserColor?.Invoke(-value.Color_TargetID, color);
			}
			SkeletonAnimation anim = GetSkeleton(value.Color_TargetID);
			if (anim != null)
			{
				var from = anim.skeleton.GetColor();
				return Move((c) =>
				{
					anim.skeleton.SetColor(c);
					setUserColor?.Invoke(c);
				}, (t) => Color.Lerp(from, value.Color_Color, t), value.Color_Length);
			}
			SpriteRenderer sp = GetSprite(value.Color_TargetID);
			if (sp != null)
			{
				var from = sp.color;
				return Move((c) =>
				{
					sp.color = c;
					setUserColor?.Invoke(c);
				}, (t) => Color.Lerp(from, value.Color_Color, t), value.Color_Length);
			}
			MeshRenderer ms = GetMesh(value.Color_TargetID);
			if (ms != null)
			{
				// Writes to sharedMaterial, so every renderer sharing that material changes along
				// with this one.
				var from = ms.sharedMaterial.color;
				return Move((c) =>
				{
					ms.sharedMaterial.color = c;
					setUserColor?.Invoke(c);
				}, (t) => Color.Lerp(from, value.Color_Color, t), value.Color_Length);
			}
			ParticleSystem ps = GetParticle(value.Color_TargetID);
			if (ps != null)
			{
				// Captures the start color of each active system in the hierarchy and forces Color
				// mode, so any gradient start color is replaced by a flat lerped color.
				var pss = ps.GetComponentsInChildren<ParticleSystem>();
				var from = pss.Select(p => p.main.startColor.color).ToArray();
				return Move((cs) =>
				{
					for (int i = 0; i < pss.Length; i++)
					{
						var main = pss[i].main;
						var startColor = main.startColor;
						startColor.color = cs[i];
						startColor.mode = ParticleSystemGradientMode.Color;
						main.startColor = startColor;
					}
				}, (t) => from.Select(f => Color.Lerp(f, value.Color_Color, t)).ToArray(), value.Color_Length);
			}
			return nullCoroutine();
		}
		#region オブジェクト生成、移動処理
		/// <summary>
		/// Pre-multiplies FlipRotation, which by default turns the object 180 degrees around Y, to
		/// mirror it in world space.
		/// </summary>
		void Flip(Transform t)
		{
			if (t != null)
			{
				t.rotation = FlipRotation * t.rotation;
			}
		}
		/// <summary>
		/// Spine skeletons toggle their FlipX instead of rotating. Any other target is rotated, and
		/// a missing target is ignored.
		/// </summary>
		void MakeFlip(ActionEffectData.Value value)
		{
			var skeleton = GetSkeleton(value.Flip_TargetID);
			if (skeleton != null)
			{
				skeleton.skeleton.FlipX = !skeleton.skeleton.FlipX;
			}
			else
			{
				Flip(GetTransform(value.Flip_TargetID));
			}
		}
		void MakeLayer(ActionEffectData.Value value)
		{
			var t = GetTransform(value.Layer_TargetID);
			if (t != null)
			{
				SetLayer?.Invoke(t.gameObject, value.Layer_Layer);
			}
		}
		/// <summary>
		/// The inline object is used as the prefab unless ResourceIndex is -2. A runtime resource
		/// with data then overrides it. An index of -2 also makes a null result end the node
		/// quietly instead of raising an error.
		/// </summary>
		IEnumerator MakeParticleSystem(ActionEffectData.Value value)
		{
			if (!IsEnabledParticleSystem)
			{
				yield break;
			}
			ParticleSystem prefab = null;
			if (value.ParticleSystem_Object != null && value.ParticleSystem_ResourceIndex != -2)
			{
				// editor
				prefab = value.ParticleSystem_Object.GetComponent<ParticleSystem>();
			}
			var isPsPlaying = true;
			// Group-center and center locations are passed as the overlay argument of
			// PlayParticleSystem.
			var isScreen = value.ParticleSystem_Location == ActionEffectData.LocationType.GroupCenter
				|| value.ParticleSystem_Location == ActionEffectData.LocationType.EnemyGroupCenter
				|| value.ParticleSystem_Location == ActionEffectData.LocationType.Center;
			// Target ID 0 is passed, so host-resolved locations use user index 0.
			var pos = CalcLocation(value.ParticleSystem_Location, value.ParticleSystem_Offset, value.ParticleSystem_OffsetRadius, value.ParticleSystem_LocationNodeID, 0);
			var parent = GetParent(value.ParticleSystem_Location, value.ParticleSystem_LocationNodeID);
			var resource = Data.GetParticleSystemResource(value.ParticleSystem_ResourceIndex);
			if (resource != null && resource.data != null)
			{
				// runtime
				prefab = resource.data.GetComponent<ParticleSystem>();
			}
			var path = resource != null ? resource.assetPath : value.ParticleSystem_Path;
			var color = (resource != null ? resource.color : value.ParticleSystem_Color) * InitialColor;
			ParticleSystem ps = PlayParticleSystem(prefab, path,
												   pos, parent, value.ParticleSystem_Bone,
												   value.ParticleSystem_Layer, value.ParticleSystem_Speed, isScreen, () => { isPsPlaying = false; });
			if (ps == null)
			{
				if (value.ParticleSystem_ResourceIndex == -2)
				{
					yield break;
				}
				throw MakeError(value, "パーティクルシステムの生成に失敗しました");
			}
			// Tints the created instance by the resource or node color multiplied by InitialColor.
			Multiple(ps, color);
			// Registered under this node's ID for Color, ParticleSystemStop and location lookups,
			// and removed once the node finishes.
			psDict[value.ID] = ps;
			if (FlipX) { Flip(ps.transform); }
			// Waits for the host's onFinish callback or for the player to stop. A looping system
			// never finishes on its own, so it is stopped explicitly on exit.
			while (isPsPlaying && IsPlaying)
			{
				yield return null;
			}
			if (ps != null) { if (ps.main.loop) { ps.Stop(); } psDict.Remove(value.ID); }
		}
		/// <summary>
		/// A positive FadeIn tweens alpha from 0 to the tinted color's alpha over that many
		/// seconds, and the node ends with the fade. Otherwise the color is set at once. The sprite
		/// stays registered in spDict afterwards.
		/// </summary>
		IEnumerator MakeSprite(ActionEffectData.Value value)
		{
			var pos = CalcLocation(value.Sprite_Location, value.Sprite_Offset, value.Sprite_OffsetRadius, value.Sprite_LocationNodeID, 0);
			var parent = GetParent(value.Sprite_Location, value.Sprite_LocationNodeID);
			var resource = Data.GetSpriteResource(value.Sprite_ResourceIndex);
			var sprite = resource != null ? resource.data : value.Sprite_Object;
			var path = resource != null ? resource.assetPath : value.Sprite_Path;
			var color = (resource != null ? resource.color : value.Sprite_Color) * InitialColor;
			SpriteRenderer sp = MakeSpriteRenderer(sprite, path,
													   pos, parent, value.Sprite_Layer, value.Sprite_AlphaCompositing);
			if (sp == null) { throw MakeError(value, "スプライトの生成に失敗しました"); }
			spDict[value.ID] = sp;
			if (FlipX) { Flip(sp.transform); }
			if (value.Sprite_FadeIn > 0)
			{
				var from = color;
				var to = color;
				from.a = 0;
				sp.color = from;
				return Move((c) => sp.color = c, (t) => Color.Lerp(from, to, t), value.Sprite_FadeIn);
			}
			sp.color = color;
			return nullCoroutine();
		}
		/// <summary>
		/// Same flow as MakeSprite, but the color goes to the mesh's shared material.
		/// </summary>
		IEnumerator MakeMesh(ActionEffectData.Value value)
		{
			var pos = CalcLocation(value.Mesh_Location, value.Mesh_Offset, value.Mesh_OffsetRadius, value.Mesh_LocationNodeID, 0);
			var parent = GetParent(value.Mesh_Location, value.Mesh_LocationNodeID);
			var resource = Data.GetMeshResource(value.Mesh_ResourceIndex);
			var prefab = resource != null ? resource.data : value.Mesh_Object;
			var path = resource != null ? resource.assetPath : value.Mesh_Path;
			var color = (resource != null ? resource.color : value.Mesh_Color) * InitialColor;
			MeshRenderer ms = MakeMeshRenderer(prefab, path,
													 pos, parent, value.Mesh_Layer);
			if (ms == null) { throw MakeError(value, "メッシュの生成に失敗しました"); }
			msDict[value.ID] = ms;
			if (FlipX) { Flip(ms.transform); }
			if (value.Mesh_FadeIn > 0)
			{
				var from = color;
				var to = color;
				from.a = 0;
				ms.sharedMaterial.color = from;
				return Move((c) => ms.sharedMaterial.color = c, (t) => Color.Lerp(from, to, t), value.Mesh_FadeIn);
			}
			ms.sharedMaterial.color = color;
			return nullCoroutine();
		}
		/// <summary>
		/// Same flow as MakeSprite for a Spine skeleton. The optional start animation runs on track
		/// 0 and is applied by Update(0) and LateUpdate, so the skeleton shows that pose straight
		/// away. An unknown animation name is ignored here rather than raising an error.
		/// </summary>
		IEnumerator MakeSpineSkeleton(ActionEffectData.Value value)
		{
			var pos = CalcLocation(value.SpineSkeleton_Location, value.SpineSkeleton_Offset, value.SpineSkeleton_OffsetRadius, value.SpineSkeleton_LocationNodeID, 0);
			var parent = GetParent(value.SpineSkeleton_Location, value.SpineSkeleton_LocationNodeID);
			var resource = Data.GetSkeletonAnimationResource(value.SpineSkeleton_ResourceIndex);
			var prefab = resource != null ? resource.data : value.SpineSkeleton_Object;
			var path = resource != null ? resource.assetPath : value.SpineSkeleton_Path;
			var color = (resource != null ? resource.color : value.SpineSkeleton_Color) * InitialColor;
			SkeletonAnimation sk = MakeSkeletonAnimation(prefab, path,
															  pos, parent, value.SpineSkeleton_Layer);
			if (sk == null) { throw MakeError(value, "スケルトンアニメーションの生成に失敗しました"); }
			skDict[value.ID] = sk;
			if (FlipX) { Flip(sk.transform); }
			if (!String.IsNullOrEmpty(value.SpineSkeleton_AnimationName))
			{
				var animation = sk.state.Data.SkeletonData.FindAnimation(value.SpineSkeleton_AnimationName);
				if (animation != null)
				{
					sk.state.SetAnimation(0, animation, value.SpineSkeleton_Loop);
					sk.Update(0);
					sk.LateUpdate();
				}
			}
			if (value.SpineSkeleton_FadeIn > 0)
			{
				var from = color;
				var to = color;
				from.a = 0;
				sk.skeleton.SetColor(from);
				return Move((t) => sk.skeleton.SetColor(t), (t) => Color.Lerp(from, to, t), value.SpineSkeleton_FadeIn);
			}
			sk.skeleton.SetColor(color);
			return nullCoroutine();
		}
		/// <summary>
		/// The host loader is tried first, then the resource's data, then the inline file. The
		/// nested player shares this player's settings and is tied to disposables, so stopping this
		/// player stops it too. The node stays busy until the nested player stops playing; one with
		/// no Start root never plays, so the node ends at once.
		/// </summary>
		IEnumerator MakeAction(ActionEffectData.Value value)
		{
			var resource = Data.GetNodeResource(value.Action_ResourceIndex);
			var path = resource != null ? resource.assetPath : value.Action_Path;
			var file = MakeActionFile?.Invoke(path);
			if(file == null) { file = resource != null ? resource.data : value.Action_File; }
			if (file != null)
			{
				var player = MakePlayer(file);
				Disposable.Create(() => player.Stop()).AddTo(disposables);
				player.Play();
				while (player.IsPlaying)
				{
					yield return null;
				}
			}
			else
			{
				throw MakeError(value, "ファイルの取得に失敗しました");
			}
		}
		/// <summary>
		/// Only systems still registered in psDict, meaning their creating node is still waiting,
		/// can be stopped. Unknown IDs are ignored.
		/// </summary>
		void MakeParticleSystemStop(ActionEffectData.Value value)
		{
			ParticleSystem ps;
			if (psDict.TryGetValue(value.ParticleSystemStop_ID, out ps) && ps != null)
			{
				ps.Stop();
			}
		}

		/// <summary>
		/// The start position is taken when the node runs. Progress passes through the easing curve
		/// before the lerp. The node's own target ID goes to CalcLocation, so a host location
		/// resolves with that user index.
		/// </summary>
		IEnumerator MakeMove(ActionEffectData.Value value)
		{
			var t = GetTransform(value.Move_TargetID);
			if (t == null)
			{
				return nullCoroutine();
			}
			var from = t.localPosition;
			var to = CalcLocation(value.Move_Location, value.Move_Offset, value.Move_OffsetRadius, value.Move_LocationNodeID, value.Move_TargetID);
			var easing = MakeEasing(value.Move_EasingType, value.Move_Easing);
			return Move((p) => t.localPosition = p, (s) => Vector3.Lerp(from, to, easing(s)), value.Move_Length);
		}

		/// <summary>
		/// Rotates around local Z relative to the starting rotation, by an amount that always
		/// equals Rotate_Angle at the end. With an angle of 90 and EaseIn level 2, the rotation at
		/// half time is 22.5 degrees.
		/// </summary>
		IEnumerator MakeRotate(ActionEffectData.Value value)
		{
			var t = GetTransform(value.Rotate_TargetID);
			if (t == null)
			{
				return nullCoroutine();
			}
			var from = t.localRotation.eulerAngles.z;
			var to = from + value.Rotate_Angle;
			var startRotation = t.localRotation;
			var easing = MakeEasing(value.Rotate_EasingType, value.Rotate_Easing);
			return Move((a) => t.localRotation = startRotation * Quaternion.Euler(0, 0, a), (s) => Mathf.Lerp(0, to - from, easing(s)), value.Rotate_Length);
		}

		/// <summary>
		/// Scales to the absolute Scale_To, not by a factor of the current scale.
		/// </summary>
		IEnumerator MakeScale(ActionEffectData.Value value)
		{
			var t = GetTransform(value.Scale_TargetID);
			if (t == null)
			{
				return nullCoroutine();
			}
			var from = t.localScale;
			var to = value.Scale_To;
			var easing = MakeEasing(value.Scale_EasingType, value.Scale_Easing);
			return Move((sc) => t.localScale = sc, (s) => Vector3.Lerp(from, to, easing(s)), value.Scale_Length);
		}

		IEnumerator MakeJump(ActionEffectData.Value value)
		{
			var t = GetTransform(value.Jump_TargetID);
			if (t == null)
			{
				return nullCoroutine();
			}
			// Endpoints are world positions and are written to position.
			var from = t.position;
			var to = CalcLocation(value.Jump_Location, value.Jump_Offset, value.Jump_OffsetRadius, value.Jump_LocationNodeID, value.Jump_TargetID);
			// The arc term -4h·s(s-1) is zero at both ends and h at the middle, while the
			// horizontal motion is linear. With height 2 at s=0.5, the lerped point is raised by
			// 2.
			Func<float, Vector3> curve = (s) => Vector3.Lerp(from, to, s) - new Vector3(0, 4 * value.Jump_Height * s * (s - 1), 0);
			return Move((p) => t.position = p, curve, value.Jump_Length);
		}

		IEnumerator MakeQuake(ActionEffectData.Value value)
		{
			var t = GetTransform(value.Quake_TargetID);
			if (t == null)
			{
				return nullCoroutine();
			}
			var from = t.position;
			// Swings x around the starting point, keeping y and z fixed at their starting values.
			// Frequency counts full cycles over the whole length, so with 3, x crosses its start
			// six times before returning to it at the end.
			Func<float, Vector3> curve = (s) => new Vector3(from.x + value.Quake_Amplitude * Mathf.Sin(2 * Mathf.PI * s * value.Quake_Frequency), from.y, from.z);
			return Move((p) => t.position = p, curve, value.Quake_Length);
		}

		/// <summary>
		/// Requires user skeleton 0 and a texture, and otherwise does nothing. The curve is stored
		/// under this node's ID so TrailEnable nodes can switch it.
		/// </summary>
		void MakeTrail(ActionEffectData.Value value)
		{
			var skeleton = GetSkeleton(0);
			if (skeleton == null || value.Trail_Texture == null)
			{
				return;
			}
			var curve = MakeTrailCurve(value.Trail_Texture, value.Trail_HeadBone, value.Trail_HeadBoneOffset, value.Trail_TailBone, value.Trail_TailBoneOffset,
				value.Trail_Color, value.Trail_AlphaCompositing, value.Trail_Lifetime, value.Trail_Speed, value.Trail_Layer);
			trDict[value.ID] = curve;
		}

		/// <summary>
		/// Sets emittable on the trail made by node TrailEnable_NodeID. An unknown ID is ignored.
		/// </summary>
		void MakeTrailEnable(ActionEffectData.Value value)
		{
			TrailCurve curve;
			if (trDict.TryGetValue(value.TrailEnable_NodeID, out curve))
			{
				curve.emittable = value.TrailEnable_Enabled;
			}
		}
		#endregion

		/// <summary>
		/// Keeps the node busy until the playback time passes the length plus SE_EndOffset, or
		/// until completion. With a 2-second clip and an offset of -0.5, the children start at 1.5
		/// seconds. If PlaySe is unset, the node finishes at once.
		/// </summary>
		IEnumerator MakeSe(ActionEffectData.Value value)
		{
			if (PlaySe != null)
			{
				var resource = Data.GetAudioClipResource(value.SE_ResourceIndex);
				var clip = resource != null ? resource.data : value.SE_Clip;
				var path = resource != null ? resource.assetPath : value.SE_Path;
				bool waiting = true;
				PlaySe(clip, path, value.SE_Volume,
					(time, length) => waiting = time < length + value.SE_EndOffset,
					() => waiting = false);
				yield return new WaitWhile(() => waiting);
			}
		}
		/// <summary>
		/// Waits for the host's default hit sound to reach its length or to complete. The node
		/// finishes at once if the delegate is unset.
		/// </summary>
		IEnumerator MakeDefaultHitSe(ActionEffectData.Value value)
		{
			if (PlayDefaultHitSe != null)
			{
				bool waiting = true;
				PlayDefaultHitSe(value.DefaultHitSE_Volume,
					(time, length) => waiting = time < length,
					() => waiting = false);
				yield return new WaitWhile(() => waiting);
			}
		}
		/// <summary>
		/// Same wait as MakeDefaultHitSe, using the trigger sound delegate and TriggerSE_Volume.
		/// </summary>
		IEnumerator MakeTriggerSe(ActionEffectData.Value value)
		{
			if (PlayTriggerSe != null)
			{
				bool waiting = true;
				PlayTriggerSe(value.TriggerSE_Volume,
					(time, length) => waiting = time < length,
					() => waiting = false);
				yield return new WaitWhile(() => waiting);
			}
		}
		/// <summary>
		/// Same wait as MakeSe but through PlayVoice, using Voice_Volume and Voice_EndOffset.
		/// </summary>
		IEnumerator MakeVoice(ActionEffectData.Value value)
		{
			if (PlayVoice != null)
			{
				var resource = Data.GetAudioClipResource(value.SE_ResourceIndex);
				var clip = resource != null ? resource.data : value.SE_Clip;
				var path = resource != null ? resource.assetPath : value.SE_Path;
				bool waiting = true;
				PlayVoice(clip, path, value.Voice_Volume,
					(time, length) => waiting = time < length + value.Voice_EndOffset,
					() => waiting = false);
				yield return new WaitWhile(() => waiting);
			}
		}

		/// <summary>
		/// Missing loop data is an error. The loop plays on user transform 0, and the node finishes
		/// at once if that transform is missing.
		/// </summary>
		IEnumerator MakeQuadMeshLoop(ActionEffectData.Value value)
		{
			if (value.QuadMeshLoop_Object == null)
			{
				throw MakeError(value, "ループデータが存在しません");
			}
			var t = GetTransform(0);
			if (t == null)
			{
				yield break;
			}
			var isLoopPlaying = true;
			PlayQuadMeshLoop(value.QuadMeshLoop_Object, t.gameObject, value.QuadMeshLoop_Speed);
			// isLoopPlaying is never changed after this point, so the node stays busy while the
			// player is playing.
			while (IsPlaying && isLoopPlaying)
			{
				yield return null;
			}
		}

		#region 制御・イベント発行処理
		void MakeHit(ActionEffectData.Value value)
		{
			// The counter is raised before OnHit, so IsDoneLastHit already reads true inside the
			// callback for the last hit.
			hitCount++;
			// Uses the Target location type, so the offset is mirrored in x when FlipX is set. For
			// example, a Hit_Offset of (1,0,0) with zero radius and OffsetScale 1 reports
			// (-1,0,0).
			OnHit?.Invoke(value.Hit_Index, GetOffset(ActionEffectData.LocationType.Target, value.Hit_Offset, value.Hit_OffsetRadius));
		}

		void MakeEnd(ActionEffectData.Value value)
		{
			endCount++;
			// Only the last End node reached finishes the effect. With two End nodes, the first
			// one returns here and the second stops the player.
			if (endCount < totalEndCount) { return; }
			// Registered particle systems are told to stop before Stop clears the dictionaries and
			// fires OnEnd.
			foreach (var ps in psDict.Values)
			{
				if (ps != null) { ps.Stop(); }
			}
			Stop(true);
		}
		#endregion
		#endregion
	}


}
