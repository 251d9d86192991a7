/*
 * Builds and tracks the scene objects, sounds and timing hooks that ActionEffectDataPlayer
 * instances need to play an action effect, and tears all of them down together. MakePlayer wires
 * each data player's callbacks to the Make* and PlayAudioClip methods, and each created object is
 * recorded in a per-type list. When every player has reported its end, or Stop is called, Dispose
 * stops the players, clears particles, destroys the created objects and detaches sound callbacks.
 * The delegates read model and timer when they run, so both must be set before playback. Sorting
 * group and layer choices come from PlayerGroup, PlayerLayer and NormalLayerGroup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using Spine.Unity;
using Spine.Unity.Gemini;
using GeServerAgent.Utility;
using Gemini.Resource.Sound;

namespace Gemini
{
	#region Play

	public class BaseActionPlayer : IDisposable
	{
		/// <summary>
		/// Static and shared by every instance; MakeSpriteRenderer and MakeTrailCurve read its
		/// materials and trail prefab, so it must be assigned before either runs.
		/// </summary>
		public static ActionEffectPlayerResource resource;

		/// <summary>
		/// Each list holds what this player created so Dispose and the colour and group methods can
		/// reach it; entries can become Unity-null once their objects are destroyed elsewhere,
		/// hence the null checks when iterating.
		/// </summary>
		protected List<ParticleSystem> particles = new List<ParticleSystem>();
		protected List<SpriteRenderer> sprites = new List<SpriteRenderer>();
		protected List<MeshRenderer> meshes = new List<MeshRenderer>();
		protected List<SkeletonAnimation> skeletons = new List<SkeletonAnimation>();
		protected List<TrailCurve> trails = new List<TrailCurve>();
		/// <summary>
		/// Keeps one sound controller together with the callbacks subscribed to it, so they can be
		/// detached later.
		/// </summary>
		public class ClipController
		{
			private ISoundController controller;
			private Action<float, float> onUpdate;
			private Action onCompleted;
			public ClipController(ISoundController controller, Action<float, float> onUpdate, Action onCompleted)
			{
				this.controller = controller;
				this.onUpdate = onUpdate;
				this.onCompleted = onCompleted;
				controller.OnUpdate += onUpdate;
				controller.OnCompleted += onCompleted;
			}
			/// <summary>
			/// Only a controller that is still playing is changed: looping is switched off so it
			/// ends on its own, and both callbacks are removed so they no longer fire into a
			/// disposed player.
			/// </summary>
			public void Dispose()
			{
				if (controller.IsPlaying)
				{
					controller.Loop = false;
					controller.OnUpdate -= onUpdate;
					controller.OnCompleted -= onCompleted;
				}
			}
		}
		protected List<ClipController> clipControllers = new List<ClipController>();

		protected List<ActionEffectDataPlayer> players = new List<ActionEffectDataPlayer>();

		protected SceneModel model;
		protected TimeNode timer; 

		public AudioClip HitSe { get; set; }
		public ParticleSystem HitParticleSystem { get; set; }
		public AudioClip TriggerSe { get; set; }
		public event Action OnDispose;
		public Action<Exception> OnErrorCallback { get; set; }

		/// <summary>
		/// Counts OnEnd calls from the current players; MakePlayer's OnEnd compares it with
		/// players.Count.
		/// </summary>
		private int endCounter { get; set; } = 0;

		public Transform PlayerParent { get; set; }
		public SceneWorld.Group? PlayerGroup { get; set; }
		public int? PlayerLayer { get; set; }

		public SceneWorld.Group NormalLayerGroup { get; set; } = SceneWorld.Group.Character;

		/// <summary>
		/// Stays true during a fade-out in Stop even though players has already been cleared.
		/// </summary>
		public bool IsPlaying => isStopping || players.Any(p => p.IsPlaying);

		private bool isStopping = false;

		public bool IsDisposed { get; private set; } = false;
		public bool IsAudioEnabled { get; set; } = true;

		/// <summary>
		/// With no players this returns at once and neither fades nor disposes. Otherwise OnEnd is
		/// cleared before each Stop so a stopped player cannot re-enter the end counting and
		/// trigger Dispose early; Dispose then runs either immediately or after FadeOutResources
		/// finishes.
		/// </summary>
		public void Stop(float fadeOutTime = 0)
		{
			if (players.Count == 0)
			{
				return;
			}
			foreach (ActionEffectDataPlayer player in players)
			{
				player.OnEnd = null;
				player.Stop(false);
			}
			players.Clear();
			endCounter = 0;
			isStopping = true;
			if (fadeOutTime > 0.0f)
			{
				Observable.FromCoroutine(_ => FadeOutResources(fadeOutTime), false)
				.Subscribe(_ =>
				{
					isStopping = false;
					Dispose();
				});
			}
			else
			{
				isStopping = false;
				Dispose();
			}
		}

		/// <summary>
		/// May run more than once (from OnEnd and from Stop); the lists are cleared each time, so a
		/// later call only repeats the property reset and the OnDispose event. OnDispose is raised
		/// before IsDisposed becomes true.
		/// </summary>
		public virtual void Dispose()
		{
			foreach (ActionEffectDataPlayer player in players)
			{
				player.Stop(false);
			}
			players.Clear();

			foreach (ParticleSystem particle in particles)
			{
				if (particle != null)
					particle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			}

			foreach (SpriteRenderer sprite in sprites)
			{
				if (sprite != null)
					GameObject.Destroy(sprite.gameObject);
			}

			foreach (MeshRenderer mesh in meshes)
			{
				if (mesh != null)
					GameObject.Destroy(mesh.gameObject);
			}

			foreach (var skeleton in skeletons)
			{
				if (skeleton != null)
					GameObject.Destroy(skeleton.gameObject);
			}

			foreach (var trail in trails)
			{
				if (trail != null)
					GameObject.Destroy(trail.gameObject);
			}

			foreach (var controller in clipControllers)
			{
				controller?.Dispose();
			}

			particles.Clear();
			sprites.Clear();
			meshes.Clear();
			skeletons.Clear();
			trails.Clear();
			clipControllers.Clear();

			HitSe = null;
			HitParticleSystem = null;
			TriggerSe = null;
			PlayerParent = null;

			OnDispose?.Invoke();
			IsDisposed = true;
		}

		/// <summary>
		/// Creates a data player whose callbacks route object creation and sound back into this
		/// instance, then registers it in players. isAudioEnabled is captured per player and
		/// combined with IsAudioEnabled in PlayAudioClip.
		/// </summary>
		protected ActionEffectDataPlayer MakePlayer(bool isAudioEnabled = true, GameObject defaultSkeletonPrefab = null, float defaultSkeletonPrefabScale = 1.0f)
		{
			var player = new ActionEffectDataPlayer();
			player.GetTimeDelta = () => timer.Delta;
			player.SetTimeScale = s => timer.Scale = s;
			player.SetLayer = SetSortingLayer;
			player.PlayParticleSystem = (prefab, path, pos, parent, bone, layer, speed, overlay, onFinish) =>
			{
				var playerInstance = MakeParticleSystem(prefab, pos, parent, bone, layer, speed, overlay, onFinish);
				// Drops entries whose particle objects were destroyed before adding the new one,
				// so the list does not grow with dead references.
				particles = particles.FindAll(particle => particle != null);
				particles.Add(playerInstance);
				return playerInstance;
			};
			player.MakeSpriteRenderer = (sprite, path, localPosition, parent, layer, alpha) =>
			{
				var renderer = MakeSpriteRenderer(sprite, localPosition, parent, layer, alpha);
				sprites.Add(renderer);
				return renderer;
			};
			player.MakeMeshRenderer = (prefab, path, localPosition, parent, layer) =>
			{
				var renderer = MakeMeshRenderer(prefab, localPosition, parent, layer);
				meshes.Add(renderer);
				return renderer;
			};
			player.MakeSkeletonAnimation = (prefab, path, localPosition, parent, layer) =>
			{
				// A prefab from the data is used at its own scale (scale null); only the fallback
				// defaultSkeletonPrefab gets defaultSkeletonPrefabScale.
				var renderer = MakeSkeletonAnimation(prefab != null ? prefab : defaultSkeletonPrefab, localPosition, prefab != null ? (float?)null : defaultSkeletonPrefabScale, parent, layer);
				skeletons.Add(renderer);
				return renderer;
			};
			player.MakeTrailCurve = (texture, headBoneName, headOffset, tailBoneName, tailOffset, color, alpha, lifetime, speed, layer) =>
			{
				// The trail is attached to the first user transform and its first skeleton, so the
				// player's UserTransforms and UserSkeletons must each hold at least one entry.
				var trail = MakeTrailCurve(player.UserTransforms[0], player.UserSkeletons[0], texture, headBoneName, headOffset, tailBoneName, tailOffset, color, alpha, lifetime, speed, layer);
				trails.Add(trail);
				return trail;
			};

			player.PlaySe = (clip, path, volume, onUpdate, onCompleted) =>
				PlayAudioClip(SoundFileType.SE, clip, path, volume, onUpdate, onCompleted, isAudioEnabled);

			player.PlayVoice = (clip, path, volume, onUpdate, onCompleted) =>
				PlayAudioClip(SoundFileType.Voice, clip, path, volume, onUpdate, onCompleted, isAudioEnabled);

			player.PlayDefaultHitSe = (volume, onUpdate, onCompleted) =>
				PlayAudioClip(SoundFileType.SE, HitSe, null, volume, onUpdate, onCompleted, isAudioEnabled);

			player.PlayTriggerSe = (volume, onUpdate, onCompleted) =>
				PlayAudioClip(SoundFileType.SE, TriggerSe, null, volume, onUpdate, onCompleted, isAudioEnabled);

			player.PlayQuadMeshLoop = (data, target, speed) =>
			{
				var quadMeshRenderer = target.GetComponent<QuadMeshRenderer>();
				if (quadMeshRenderer != null)
				{
					quadMeshRenderer.Play(data, speed);
				}
			};

			player.OnEnd = () =>
			{
				// Disposes once every player has ended; with three players the third OnEnd raises
				// endCounter to 3, which meets players.Count.
				if (++endCounter >= players.Count)
				{
					Dispose();
				}
			};

			player.IsEnabledParticleSystem = GeServerAgent.Model.Service.OptionService.Instance.OptionData.IsEnabledParticleSystem;
			player.OnError = OnError;

			players.Add(player);
			return player;
		}

		public void OnError(Exception e)
		{
			GeLogger.Warning(e);
			OnErrorCallback?.Invoke(e);
		}

		/// <summary>
		/// PlayerGroup, when set, overrides every layer type; Normal maps to NormalLayerGroup,
		/// which ChangeNormalLayerGroup can change, and unknown types fall back to Character.
		/// </summary>
		protected SceneWorld.Group GetWorldGroup(ActionEffectData.LayerType layer)
		{
			if (PlayerGroup != null)
			{
				return PlayerGroup.Value;
			}
			switch (layer)
			{
			case ActionEffectData.LayerType.BackgroundEffect:
				return SceneWorld.Group.BackgroundEffect;
			case ActionEffectData.LayerType.Normal:
				return NormalLayerGroup;
			case ActionEffectData.LayerType.Effect:
				return SceneWorld.Group.Effect;
			case ActionEffectData.LayerType.MainCanvasEffect:
				return SceneWorld.Group.MainCanvasEffect;
			case ActionEffectData.LayerType.Character:
				return SceneWorld.Group.Character;
			default:
				return SceneWorld.Group.Character;
			}
		}

		/// <summary>
		/// Recurses through all descendants, so the whole hierarchy ends up on the same layer.
		/// </summary>
		protected void SetLayer(GameObject obj, int layer)
		{
			obj.layer = layer;
			foreach (Transform child in obj.transform)
			{
				SetLayer(child.gameObject, layer);
			}
		}

		protected void SetSortingLayer(GameObject obj, ActionEffectData.LayerType layer)
		{
			model.World.SetGroup(obj.transform, GetWorldGroup(layer), false);
		}

		/// <summary>
		/// Returns null when neither the prefab nor HitParticleSystem is available, so callers must
		/// handle a missing system.
		/// </summary>
		protected ParticleSystem MakeParticleSystem(ParticleSystem prefab, Vector3 localPosition, Transform parent, string boneName, ActionEffectData.LayerType layer, float speed, bool overlay, Action onEnd)
		{
			if (parent == null)
			{
				parent = PlayerParent;
			}
			if (prefab == null)
			{
				if (HitParticleSystem == null)
				{
					return null;
				}
				prefab = HitParticleSystem;
			}
			var id = model.World.PlayParticleSystem(prefab, localPosition, parent, timer, speed, GetWorldGroup(layer),
					_ => onEnd());
			var ps = model.World.FindParticleSystem(id);
			model.World.SetGroup(ps.transform, GetWorldGroup(layer), false);
			// With no parent even after the PlayerParent fallback, the system lives at world level
			// and its rotation is multiplied by the main camera's rotation.
			if (parent == null)
			{
				ps.transform.rotation *= Camera.main.transform.rotation;
			}

			// Bone following only applies when the parent carries a SkeletonRenderer; calling
			// LateUpdate right away puts the particles on the bone now instead of at the next
			// frame's LateUpdate.
			if (parent != null && !string.IsNullOrEmpty(boneName))
			{
				var skeleton = parent.GetComponent<SkeletonRenderer>();
				if (skeleton != null)
				{
					var follower = ps.gameObject.AddComponent<BoneFollowerEx>();
					follower.boneName = boneName;
					follower.localPositionInBoneSpace = localPosition;
					follower.skeletonRenderer = skeleton;
					follower.LateUpdate();
				}
			}
			
			if (PlayerLayer != null)
			{
				SetLayer(ps.gameObject, PlayerLayer.Value);
			}

			return ps;
		}

		/// <summary>
		/// Sprite must not be null, since its name is read for the new GameObject.
		/// </summary>
		protected SpriteRenderer MakeSpriteRenderer(Sprite sprite, Vector3 localPosition, Transform parent, ActionEffectData.LayerType layer, ActionEffectData.AlphaCompositingType alpha)
		{
			if (parent == null)
			{
				parent = PlayerParent;
			}

			GameObject go = new GameObject(sprite.name);
			var renderer = go.AddComponent<SpriteRenderer>();
			renderer.sprite = sprite;
			renderer.sharedMaterial = alpha == ActionEffectData.AlphaCompositingType.Add ? resource.alphaMaterial : resource.addAlphaMaterial;
			// The last argument is true only when there is no parent.
			model.World.SetGroup(go.transform, GetWorldGroup(layer), parent == null);
			// Under a parent the renderer starts with identity local rotation and unit scale; at
			// world level it is turned by the main camera's rotation instead. Local position is
			// set after parenting so it is relative to the parent.
			if (parent != null)
			{
				go.transform.SetParent(parent);
				go.transform.localRotation = Quaternion.identity;
				go.transform.localScale = Vector3.one;
			}
			else
			{
				go.transform.rotation *= Camera.main.transform.rotation;
			}
			go.transform.localPosition = localPosition;
			
			if (PlayerLayer != null)
			{
				SetLayer(renderer.gameObject, PlayerLayer.Value);
			}

			return renderer;
		}

		/// <summary>
		/// Shared by MakeMeshRenderer and MakeSkeletonAnimation; mirrors MakeSpriteRenderer's
		/// parent handling, with the camera rotation applied only when no parent is found.
		/// </summary>
		GameObject Instantiate(GameObject prefab, Vector3 localPosition, Transform parent, ActionEffectData.LayerType layer)
		{
			if (parent == null)
			{
				parent = PlayerParent;
			}

			GameObject gobj;
			if (parent == null)
			{
				gobj = GameObject.Instantiate(prefab);
				model.World.SetGroup(gobj.transform, GetWorldGroup(layer), true);
				gobj.transform.rotation *= Camera.main.transform.rotation;
			}
			else
			{
				gobj = GameObject.Instantiate(prefab, parent);
				model.World.SetGroup(gobj.transform, GetWorldGroup(layer), false);
			}
			gobj.transform.localPosition = localPosition;

			if (PlayerLayer != null)
			{
				SetLayer(gobj, PlayerLayer.Value);
			}
			
			return gobj;
		}

		protected MeshRenderer MakeMeshRenderer(GameObject prefab, Vector3 localPosition, Transform parent, ActionEffectData.LayerType layer)
		{
			if (parent == null)
			{
				parent = PlayerParent;
			}

			var gobj = Instantiate(prefab, localPosition, parent, layer);
			// Hooks the instance's Animator and Animation to the battle time node.
			gobj.transform.AttachTimerToAnimator(TimeNode.Battle);
			gobj.transform.AttachTimerToAnimation(TimeNode.Battle);

			var meshRenderer = gobj.GetComponent<MeshRenderer>();

			if (PlayerLayer != null)
			{
				SetLayer(gobj, PlayerLayer.Value);
			}
			
			return meshRenderer;
		}

		/// <summary>
		/// Logs a warning and returns null for a null prefab.
		/// </summary>
		protected SkeletonAnimation MakeSkeletonAnimation(GameObject prefab, Vector3 localPosition, float? scale, Transform parent, ActionEffectData.LayerType layer)
		{
			if (parent == null)
			{
				parent = PlayerParent;
			}

			if (prefab == null)
			{
				GeLogger.Warning("[MakeSkeletonAnimation] parameter prefab is null...");
				return null;
			}

			var gobj = Instantiate(prefab, localPosition, parent, layer);
			if (scale != null)
			{
				gobj.transform.localScale = Vector3.one * scale.Value;
			}

			var skeletonAnimation = gobj.GetComponent<SkeletonAnimation>();
			skeletonAnimation.AttachTimer(TimeNode.Battle);

			// A skeleton with no animation set is posed on track 0 with "stand", or the first
			// animation if there is none; the zero-time Update and LateUpdate apply that pose
			// immediately.
			if (String.IsNullOrEmpty(skeletonAnimation.AnimationName))
			{
				var data = skeletonAnimation.skeletonDataAsset.GetSkeletonData(false);
				var anim = data.FindAnimation("stand") ?? data.Animations.FirstOrDefault();
				if (anim != null)
				{
					skeletonAnimation.state.SetAnimation(0, anim, false);
					skeletonAnimation.Update(0);
					skeletonAnimation.LateUpdate();
				}
			}

			if (PlayerLayer != null)
			{
				SetLayer(gobj, PlayerLayer.Value);
			}

			return skeletonAnimation;
		}

		protected BoneFollowerEx MakeBoneFollower(string boneName, SkeletonRenderer skeleton)
		{
			GameObject go = new GameObject(boneName + "Follower");
			go.transform.SetParent(skeleton.transform);

			var follower = go.AddComponent<BoneFollowerEx>();
			follower.boneName = boneName;
			follower.skeletonRenderer = skeleton;

			return follower;
		}

		/// <summary>
		/// Head and tail each follow a bone of the skeleton through a new child follower object;
		/// when both bone names match, one follower serves both ends.
		/// </summary>
		protected TrailCurve MakeTrailCurve(Transform userTransform, SkeletonRenderer skeleton, Texture2D texture, string headBoneName, Vector3 headOffset, string tailBoneName, Vector3 tailOffset, Color color, ActionEffectData.AlphaCompositingType alpha, float lifeTime, float speed, ActionEffectData.LayerType layer)
		{
			var prefab = resource.trailCurvePrefab;
			var trail = GameObject.Instantiate(prefab, userTransform).GetComponent<TrailCurve>();
			var headFollower = MakeBoneFollower(headBoneName, skeleton);
			var tailFollower = headBoneName == tailBoneName ? headFollower : MakeBoneFollower(tailBoneName, skeleton);

			trail.headRoot = headFollower.transform;
			trail.tailRoot = tailFollower.transform;
			// Offsets are added to the prefab's own head and tail values, and colours are
			// multiplied onto the prefab colours, so white leaves them unchanged.
			trail.head += headOffset;
			trail.tail += tailOffset;
			trail.headColor *= color;
			trail.tailColor *= color;
			trail.startColor *= color;
			trail.endColor *= color;
			trail.lifeTime = lifeTime;
			trail.speed = speed;
			model.World.SetGroup(trail.transform, GetWorldGroup(layer), false);

			var renderer = trail.GetComponent<MeshRenderer>() as Renderer;
			renderer.sharedMaterial = alpha == ActionEffectData.AlphaCompositingType.Add ? resource.alphaMaterial : resource.addAlphaMaterial;
			// This writes to the renderer's own material instance, so the colour and texture change
			// only this trail.
			renderer.material.color = Color.white;
			renderer.material.mainTexture = texture;

			trails.Add(trail);
			return trail;
		}

		/// <summary>
		/// With audio disabled globally or for this player, OnCompleted fires at once and nothing
		/// plays.
		/// </summary>
		protected void PlayAudioClip(SoundFileType type, AudioClip clip, string path, float volume, Action<float, float> OnUpdate, Action OnCompleted, bool isEnabled)
		{
			if (!IsAudioEnabled || !isEnabled)
			{
				OnCompleted?.Invoke();
				return;
			}

			ISoundController controller = null;
			// For SE, a non-empty path takes precedence over the passed clip: a leading "system/"
			// is removed (so "system/hit" becomes "hit") and the clip is loaded through
			// LoadSystemSe.
			if (!string.IsNullOrEmpty(path) && type == SoundFileType.SE)
			{
				if (path.StartsWith("system/"))
				{
					path = path.Substring("system/".Length);
				}

				clip = AudioManager.Instance.LoadSystemSe(path);
			}

			if (clip != null)
			{
				if (type == SoundFileType.SE)
				{
					controller = AudioManager.Instance.MakeSeController(clip);
				}
				else if (type == SoundFileType.Voice)
				{
					controller = VoiceManager.Instance.MakeVoiceController(clip);
				}
			}

			// If no clip or controller is available, OnCompleted is still invoked synchronously,
			// so the data player sees the sound as finished.
			if (controller != null)
			{
				// The ClipController subscribes the callbacks before Play starts, and is kept so
				// Dispose can detach them.
				clipControllers.Add(new ClipController(controller, OnUpdate, OnCompleted));
				controller.Play();
			}
			else
			{
				OnCompleted?.Invoke();
			}
		}

		/// <summary>
		/// Collects one colour lerp per sprite, skeleton, mesh and every particle system in each
		/// particle's hierarchy, all targeting transparent black.
		/// </summary>
		protected IEnumerator FadeOutResources(float time)
		{
			var toColor = new Color(0, 0, 0, 0);
			var lerps = sprites.Select(sp => sp.MakeColorLerp(toColor))
							.Concat(skeletons.Select(sk => sk.MakeColorLerp(toColor)))
							.Concat(meshes.Select(ms => ms.MakeColorLerp(toColor)))
							.Concat(particles.Where(ps => ps != null).SelectMany(ps => ps.GetComponentsInChildren<ParticleSystem>()).Select(ps => ps.MakeColorLerp(toColor)))
							.ToList();

			var t = 0.0f;
			while (t < time)
			{
				// The ratio stays below 1 inside the loop; for a time of 0.5 and a delta of 0.1 it
				// steps 0, 0.2, 0.4, 0.6, 0.8. Time advances by the timer's delta, so the fade
				// follows that time node's scaling.
				var ratio = t / time;
				lerps.ForEach(lerp => lerp(ratio));

				yield return null;
				t += timer.Delta;
			}
			// Ensures everything ends fully transparent regardless of where the last step landed.
			lerps.ForEach(lerp => lerp(1.0f));
		}

		/// <summary>
		/// Sets the colour on players (as their initial colour) and on objects already created;
		/// particle children are included through GetComponentsInChildren.
		/// </summary>
		public void SetEffectColor(Color color)
		{
			foreach (var player in players)
			{
				if (player != null)
				{
					player.InitialColor = color;
				}
			}

			foreach (var sprite in sprites)
			{
				if (sprite != null)
				{
					sprite.color = color;
				}
			}

			foreach (var s in skeletons)
			{
				if (s != null)
				{
					s.skeleton.SetColor(color);
				}
			}

			foreach (var mesh in meshes)
			{
				if (mesh != null)
				{
					// Setting the colour on sharedMaterial changes it for every renderer using
					// that material.
					mesh.sharedMaterial.color = color;
				}
			}

			foreach (var particle in particles.Where(particle => particle != null).SelectMany(particle => particle.GetComponentsInChildren<ParticleSystem>()))
			{
				if (particle != null)
				{
					particle.SetColor(color);
				}
			}
		}

		/// <summary>
		/// Returns offsets from the first user's position to its renderer bounds centre. A null or
		/// empty array, or a null first entry, yields a single zero vector.
		/// </summary>
		protected Vector3[] CalcUserCenter(Transform[] userTransform, bool isOneToTwo)
		{
			Vector3[] result = null;
			if (userTransform is null || userTransform.Length < 1 || userTransform[0] == null)
			{
				result = new Vector3[] { Vector3.zero };
				return result;
			}
			if (isOneToTwo)
			{
				// For the two-user case the array has two entries and only index 1 is computed;
				// index 0 stays zero.
				result = new Vector3[2];
				result[1] = GetTwoForOneCenter(userTransform);
			}
			else
			{
				if (result is null)
				{
					result = new Vector3[] { Vector3.zero };
				}
				var skeleton = userTransform[0].GetComponent<SkeletonAnimation>();
				var renderer = userTransform[0].GetComponent<SpriteRenderer>();
				var meshrenderer = userTransform[0].GetComponent<MeshRenderer>();
				if (skeleton != null)
				{
					result[0] = meshrenderer.bounds.center - userTransform[0].position;

				}
				else if (renderer != null)
				{
					result[0] = renderer.bounds.center - userTransform[0].position;

				}
				else if (meshrenderer != null)
				{
					result[0] = meshrenderer.bounds.center - userTransform[0].position;

				}
			}
			return result;
		}
		/// <summary>
		/// The renderers come from at most the first two transforms, while the position average
		/// uses every transform in the array. The result is the mean renderer bounds centre minus
		/// that average position; skeleton users are measured through their MeshRenderer.
		/// </summary>
		private Vector3 GetTwoForOneCenter(Transform[] userTransform)
		{
			var userSkeletons = userTransform.Take(2).Select(transform => transform.GetComponent<SkeletonAnimation>()).Where(animation => animation != null).ToArray();
			var userImages = userTransform.Take(2).Select(transform => transform.GetComponent<SpriteRenderer>()).Where(animation => animation != null).ToArray();
			var userMeshs = userTransform.Take(2).Select(transform => transform.GetComponent<MeshRenderer>()).Where(animation => animation != null).ToArray();

			Vector3 userCenter = Vector3.zero;
			foreach (var user in userTransform)
			{
				userCenter += user.position;
			}
			userCenter /= userTransform.Length;

			if (userSkeletons.Length != 0 && userMeshs.Length != 0)
			{
				return GetCenter(userMeshs) - userCenter;
			}
			else if (userImages.Length != 0)
			{
				return GetCenter(userImages) - userCenter;
			}
			else if (userMeshs.Length != 0)
			{
				return GetCenter(userMeshs) - userCenter;
			}

			return Vector3.zero;
		}
		/// <summary>
		/// Averages bounds centres; callers pass only non-empty arrays, so the division never uses
		/// zero.
		/// </summary>
		private Vector3 GetCenter<T>(T[] renders) where T : Renderer
		{
			var centerPos = Vector3.zero;
			foreach (var render in renders)
			{
				centerPos += render.bounds.center;
			}
			return centerPos /= renders.Length;
		}

		/// <summary>
		/// Regroups each tracked object, passing the current NormalLayerGroup and the new group to
		/// SetGroup, and only then records the new group so GetWorldGroup uses it for later
		/// objects.
		/// </summary>
		public void ChangeNormalLayerGroup(SceneWorld.Group group)
		{
			particles.ForEach(r =>
			{
				if (r != null)
					model.World.SetGroup(r.transform, NormalLayerGroup, group);
			});

			sprites.ForEach(r =>
			{
				if (r != null)
					model.World.SetGroup(r.transform, NormalLayerGroup, group);
			});

			meshes.ForEach(r =>
			{
				if (r != null)
					model.World.SetGroup(r.transform, NormalLayerGroup, group);
			});

			skeletons.ForEach(r =>
			{
				if (r != null)
					model.World.SetGroup(r.transform, NormalLayerGroup, group);
			});

			trails.ForEach(r =>
			{
				if (r != null)
					model.World.SetGroup(r.transform, NormalLayerGroup, group);
			});

			NormalLayerGroup = group;
		}
	}

	#endregion
}
