/*
 * Builds and drives the scene objects for one battle unit. MakeObjects creates either one object
 * per animation prefab or a single quad mesh, and places each at the field origin plus its own
 * offset. MakeShadow then adds one or two shadows that follow a bone or the floor position.
 * Objects, SkeletonAnimations, MeshRenderers and the shadow arrays share indexes, with index 0 as
 * the main body and index 1 read as the second body when IsTwoForOne. Position, center and
 * number-anchor queries average both bodies only while a two-for-one unit stands at its origin.
 * Only one BattleActionPlayer runs at a time, and Destroy clears every array.
 */
using System;
using System.Linq;
using UnityEngine;
using Spine.Unity;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using static Gemini.SceneWorld;
using Spine.Unity.Gemini;
using UniRx;
using UniRx.Triggers;

namespace Gemini
{
	public class BattleUnitNode
	{
		
		/// <summary>
		/// Supplies the field origin, the unit scale, the battle state and the scene world that
		/// groups are set in, and is passed on to each action player.
		/// </summary>
		public BattleModel battleModel;
        
		public GameObject[] Objects { get; private set; }
		public SkeletonAnimation[] SkeletonAnimations { get; private set; }
		public MeshRenderer[] MeshRenderers { get; private set; }
		/// <summary>
		/// Rotated, scaled local offset of each object from the field origin. IsOriginPosition and
		/// GetMainMoveDistance compare the current positions against origin plus this offset.
		/// </summary>
		public Vector3[] OriginOffsets { get; private set; }
		/// <summary>
		/// Field origin read once at creation; GetMainMoveDistance measures against it even if the
		/// field origin changes later.
		/// </summary>
		public Vector3 InitialOrigin { get; private set; }
		
		/// <summary>
		/// Holds the single running action. PlayAction stops the previous one before replacing it.
		/// </summary>
		private BattleActionPlayer actionPlayer;

		/// <summary>
		/// ElementAtOrDefault returns null for an index out of range, and ?. returns null when the
		/// array is null, so these accessors give null after Destroy or for a missing second body.
		/// </summary>
		public GameObject GetObject(int i) => Objects?.ElementAtOrDefault(i);
		public SkeletonAnimation GetSkeletonAnimation(int i) => SkeletonAnimations?.ElementAtOrDefault(i);
		public MeshRenderer GetMeshRenderer(int i) => MeshRenderers?.ElementAtOrDefault(i);

		public bool HasSkeleton => GetSkeletonAnimation(0) != null;
		
		public const string DefaultActionName = "stand";
		/// <summary>
		/// Skeleton bone whose height anchors battle numbers in GetLocalNumberBasePosition.
		/// </summary>
		private const string BattleNumberReferenceBone = "waist";

		GameObject[] ShadowObjects { get; set; }
		SpriteRenderer[] Shadows { get; set; }
		SpriteRenderer GetShadow(int i) => Shadows?.ElementAtOrDefault(i);
		public Color ShadowColor
		{
			set
			{
				foreach (var shadow in Shadows)
				{
					if (shadow != null) shadow.color = value;
				}
			}
		}
		public void SetSeparateShadowColor(int index, Color color)
		{
			var shadow = GetShadow(index);
			if (shadow == null) return;
			shadow.color = color;
		}

		/// <summary>
		/// Set by MakeObjects through IsTwoForOneUnit. When true, code indexes bodies 0 and 1
		/// directly, and MakeShadow makes two shadows.
		/// </summary>
		public bool IsTwoForOne { get; private set; }

		public int Count => Objects?.Length ?? 0;
		
		public Vector3 Position(int index) => GetObject(index)?.transform.position ?? Vector3.zero;
		/// <summary>
		/// Midpoint of both bodies, used only while the unit is at its origin. For example, bodies
		/// at (0,0,0) and (2,0,0) give (1,0,0); otherwise body 0's position is returned.
		/// </summary>
		public Vector3 PositionConsiderMultiple(BattleUnit unit)
		{
			if (IsTwoForOne && IsOriginPosition(unit))
			{
				return ((GetObject(0)?.transform.position ?? Vector3.zero) + (GetObject(1)?.transform.position ?? Vector3.zero)) / 2;
			}
			
			return Position(0);
		}
		/// <summary>
		/// One height per shadow. It stays 0 except for resource-less units whose shadow follows a
		/// bone, where MakeShadow derives it from a camera ray.
		/// </summary>
		public float[] FloorHeights { get; private set; }
		/// <summary>
		/// Always uses body 0 and FloorHeights[0]. z is pushed 0.01 away from the body, matching
		/// the bone-shadow constraint.
		/// </summary>
		public Vector3 FloorPosition => new Vector3(Position(0).x, FloorHeights[0] , Position(0).z + 0.01f);
		/// <summary>
		/// With no mesh renderer, falls back to a zero-size box at body 0, so the center equals the
		/// position.
		/// </summary>
		public Bounds Bounds(int index) => GetMeshRenderer(index)?.bounds ?? new Bounds(Position(0), Vector3.zero);
		/// <summary>
		/// x is dropped, so only the height and depth offset remain. For example, bounds center
		/// (3,1.5,2) with position (3,0,2) gives (0,1.5,0).
		/// </summary>
		public Vector3 LocalCenter
		{
			get
			{
				var center = Bounds(0).center - Position(0);
				
				return new Vector3(0, center.y, center.z);
			}
		}

		/// <summary>
		/// Null when the body has no skeleton or the skeleton lacks the waist bone, which lets
		/// callers fall back to mesh bounds.
		/// </summary>
		private Vector3? GetWaistBoneWorldPosition(int index)
		{
			var skeletonAnimation = GetSkeletonAnimation(index);
			if (skeletonAnimation == null) return null;

			var bone = skeletonAnimation.skeleton.FindBone(BattleNumberReferenceBone);
			if (bone == null) return null;

			return bone.GetWorldPosition(skeletonAnimation.transform);
		}

		/// <summary>
		/// Only unit resources use the waist bone; other units and skeletons without the bone fall
		/// back to mesh centers. A two-for-one unit at its origin averages both waists, so heights
		/// of 1.2 and 1.0 give 1.1.
		/// </summary>
		public Vector3 GetLocalNumberBasePosition(BattleUnit unit)
		{
			if (unit.Resource.IsUnitResource(unit.Entity.UnitType))
			{
				var waistLocal = GetWaistBoneWorldPosition(0);
				if (waistLocal != null)
				{
					Vector3 localWaist = waistLocal.Value - Position(0);

					if (IsTwoForOne && IsOriginPosition(unit))
					{
						var waist2 = GetWaistBoneWorldPosition(1);
						if (waist2 != null)
						{
							Vector3 localWaist2 = waist2.Value - Position(1);
							return new Vector3(0, (localWaist.y + localWaist2.y) / 2, (localWaist.z + localWaist2.z) / 2);
						}
					}

					return new Vector3(0, localWaist.y, localWaist.z);
				}
			}

			return LocalCenterConsiderMultiple(unit);
		}

		/// <summary>
		/// Averages the two mesh bounds centers and subtracts the bodies' midpoint, so the result
		/// is relative to PositionConsiderMultiple. x is zeroed as in LocalCenter.
		/// </summary>
		public Vector3 LocalCenterConsiderMultiple(BattleUnit unit)
		{
			if (IsTwoForOne && IsOriginPosition(unit))
			{
				var center1 = GetMeshRenderer(0)?.bounds.center ?? new Bounds(Position(0), Vector3.zero).center;
				var center2 = GetMeshRenderer(1)?.bounds.center ?? new Bounds(Position(0), Vector3.zero).center;
				var center = ((center1 + center2) / 2) - PositionConsiderMultiple(unit);
				
				return new Vector3(0, center.y, center.z);
			}
			else
			{
				return LocalCenter;
			}
		}

		/// <summary>
		/// Horizontal tolerance used by IsDifferentPos when deciding whether a body is at its
		/// origin.
		/// </summary>
		private readonly float widthError = 0.1f;

		/// <summary>
		/// MakeShadow must run second, because it reads IsTwoForOne, the bodies and their skeletons
		/// and bounds that MakeObjects sets up.
		/// </summary>
		public BattleUnitNode(BattleModel battle, BattleUnit unit, Transform parent, QuadMeshRenderer unitQuadMeshPrefab,
			BoneFollowerEx boneShadowPrefab, GameObject pivotShadowPrefab)
		{
			battleModel = battle;
			MakeObjects(unit, parent, unitQuadMeshPrefab);
			MakeShadow(unit, boneShadowPrefab, pivotShadowPrefab);
		}

		/// <summary>
		/// After the arrays are nulled, the index accessors return null and Count returns 0.
		/// </summary>
		public void Destroy()
		{
			if (Objects != null)
			{
				foreach (var obj in Objects)
				{
					if (obj != null) UnityEngine.Object.Destroy(obj);
				}
			}
			
			if (ShadowObjects != null)
			{
				foreach (var shadow in ShadowObjects)
				{
					if (shadow != null) UnityEngine.Object.Destroy(shadow);
				}
			}
			
			Objects = null;
			SkeletonAnimations = null;
			MeshRenderers = null;
			ShadowObjects = null;
			Shadows = null;
		}

		/// <summary>
		/// Only deactivates the objects; the arrays and the action player are kept, unlike Destroy.
		/// </summary>
		public void Hide()
		{
			if (Objects != null)
			{
				foreach (var obj in Objects)
				{
					if (obj != null) obj.SetActive(false);
				}
			}
			
			if (ShadowObjects != null)
			{
				foreach (var shadow in ShadowObjects)
				{
					if (shadow != null) shadow.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Null data is ignored. Otherwise the current action stops without a fade, and the new
		/// player's layer group follows unit.ActiveLayer.
		/// </summary>
		public void PlayAction(BattleUnit unit, ActionEffectData data)
		{
			if (data == null) return;

			StopAction(0);
			actionPlayer = BattleActionPlayer.Play(battleModel, unit, data, true, null);
			actionPlayer.ChangeNormalLayerGroup(unit.ActiveLayer ? Group.PlayerMotion : Group.Character); 
		}

		public void StopAction(float fadeOutTime = 0)
		{
			actionPlayer?.Stop(fadeOutTime);
			actionPlayer = null;
		}

		/// <summary>
		/// Works on track 0 only. Unless reset is set, it does nothing when the same animation
		/// already plays there, so a loop is not restarted. Unknown names are silently ignored.
		/// </summary>
		public void PlaySkeletonAnimation(string animationName, bool loop = true, int skeletonIndex = 0, bool reset = false)
		{
			var skeleton = GetSkeletonAnimation(skeletonIndex);
			if (skeleton == null) return;
			
			if(!reset)
			{
				if (skeleton.state.GetCurrent(0)?.Animation?.Name == animationName) return;
			}
			
			var animation = skeleton.state.Data.SkeletonData.FindAnimation(animationName);
			if (animation != null)
			{
				skeleton.state.SetAnimation(0, animation, loop);
			}
		}

		/// <summary>
		/// Motion fades any action out over 0.5 s and loops the default stand on body 0, and on
		/// body 1 for two-for-one units. ActionEffect runs only while the unit is alive and the
		/// battle is not exiting, returning, lost or won. Stop fades out, while Dispose stops at
		/// once.
		/// </summary>
		public void PlayWaitAction(BattleUnit unit, BattleUnit.WaitType waitType)
		{
			switch (waitType)
			{
				case BattleUnit.WaitType.Motion:
					if (!unit.IsDead)
					{
						StopAction(0.5f);
						PlaySkeletonAnimation(DefaultActionName, true);
                        if (this.IsTwoForOne)
                        {
							PlaySkeletonAnimation(DefaultActionName, true, 1);
                        }

					}
					break;
				case BattleUnit.WaitType.ActionEffect:
					if (!unit.IsDead && 
						battleModel.State != BattleLogicState.Exit && 
					    battleModel.State != BattleLogicState.Return &&
					    battleModel.State != BattleLogicState.Lose &&
					    battleModel.State != BattleLogicState.Win)
					{
                        if (unit.Resource.WaitAction != null)
                        {
							PlayAction(unit, unit.Resource.WaitAction);
                        }
                        else
                        {
							PlaySkeletonAnimation(DefaultActionName);
						}
					}
					break;
				case BattleUnit.WaitType.Stop:
					StopAction(0.5f);
					break;
				case BattleUnit.WaitType.Dispose:
					StopAction();
					break;
			}
		}
		
		/// <summary>
		/// True only when exactly one track exists and that track's animation has the given name.
		/// </summary>
		private bool IsPlayingSkeletonAnimation(string animationName, int skeletonIndex = 0)
		{
			var skeleton = GetSkeletonAnimation(skeletonIndex);
			if (skeleton == null) return false;
			
			return skeleton.state.Tracks.Count == 1 && skeleton.state.Tracks.First().Animation.Name == animationName;
		}
		
		
		/// <summary>
		/// Tints the shadows, skeletons, mesh materials and, while one is playing, the current
		/// action's effects.
		/// </summary>
		public void SetEffectColor(Color color)
		{
			ShadowColor = color;
			SetSkeletonColor(color);
			SetMeshColor(color);
			
			if (actionPlayer != null &&  actionPlayer.IsPlaying)
				actionPlayer.SetEffectColor(color);
		}

		void SetSkeletonColor(Color color)
		{
			if(SkeletonAnimations == null)
				return;
			
			foreach (var skeleton in SkeletonAnimations)
			{
				if (skeleton != null && skeleton.skeleton != null)
					skeleton.skeleton.SetColor(color);
			}
		}
		
		void SetMeshColor(Color color)
		{
			if(MeshRenderers == null)
				return;
			foreach (var mesh in MeshRenderers)
			{
				// Setting the color on sharedMaterial changes the material asset itself, so other
				// renderers that use it change too.
				if (mesh != null && mesh.sharedMaterial != null)
					mesh.sharedMaterial.color = color;
			}
		}

		/// <summary>
		/// Null bodies are skipped. The group that UnitNodeUtility returns is passed to the running
		/// action so its layer follows the unit.
		/// </summary>
		public void SetActiveLayer(bool active)
		{
			var Group = UnitNodeUtility.SetActiveLayer(active, Objects.Where(node => node != null).Select(node => node.transform), battleModel.Model);
			actionPlayer?.ChangeNormalLayerGroup(Group);
		}

		void MakeObjects(BattleUnit unit, Transform parent, QuadMeshRenderer unitQuadMeshPrefab)
		{
			this.IsTwoForOne = IsTwoForOneUnit(unit);
			
			// With animation prefabs, one object is made per prefab; otherwise a single quad shows
			// the battle image.
			if (unit.Resource.AnimationPrefabs != null)
			{
				Objects = new GameObject[unit.Resource.AnimationPrefabs.Length];
				SkeletonAnimations = new SkeletonAnimation[unit.Resource.AnimationPrefabs.Length];
				MeshRenderers = new MeshRenderer[unit.Resource.AnimationPrefabs.Length];
				
				for (int i = 0; i < unit.Resource.AnimationPrefabs.Length; i++)
				{
					var obj = UnityEngine.Object.Instantiate(unit.Resource.AnimationPrefabs[i], parent);
					Objects[i] = obj;
					SkeletonAnimations[i] = obj.GetComponent<SkeletonAnimation>();
					MeshRenderers[i] = obj.GetComponent<MeshRenderer>();
				}
			}
			else
			{
				var quad = UnityEngine.Object.Instantiate(unitQuadMeshPrefab, parent);
				quad.Initialize(unit.Resource.BattleImage);
				quad.transform.position = Vector3.zero;
				// The quad mesh advances each frame by the battle clock's delta rather than
				// Unity's frame time.
				quad.UpdateAsObservable().Subscribe(_ => quad.QuadMesh.Update(TimeNode.Battle.Delta));
	
				Objects = new[] { quad.gameObject };
			}
			
			// Rebuilt from Objects so that the quad branch also gets arrays of the same length.
			// Entries are null where a component is missing.
			SkeletonAnimations = Objects.Select(obj => obj.GetComponent<SkeletonAnimation>()).ToArray();
			MeshRenderers = Objects.Select(obj => obj.GetComponent<MeshRenderer>()).ToArray();
			OriginOffsets = new Vector3[Objects.Length];
			
			var origin = battleModel.Field.GetOrigin(unit.Index);
			InitialOrigin = origin;

			// Objects face the camera, and enemies built from animation prefabs are turned 180
			// degrees about Y.
			var rotation = Camera.main.transform.rotation * 
			               (unit.Resource.AnimationPrefabs != null && unit.IsEnemy ? Quaternion.Euler(0, 180, 0) : Quaternion.identity);
			var scale = unit.Resource.HasUnitResource ? 
				battleModel.Field.DefaultUnitScale : unit.Entity.GetEnemy().ResourceScale;
			for (int i = 0; i < Objects.Length; i++)
			{
				var node = Objects[i];

				// For two-for-one units, the prefab's own x scale is divided out before the local
				// position is scaled. For example, scale 2 with localScale.x 0.5 gives 4, so
				// localPosition (1,0,0) becomes a 4-unit offset before rotation. The offset must
				// be computed before localScale is overwritten below.
				var fixedScale = IsTwoForOne ? scale / node.transform.localScale.x : scale;
				OriginOffsets[i] = rotation * (fixedScale * node.transform.localPosition);
				node.name = unit.UnitName;
				node.transform.position = origin + OriginOffsets[i];
				node.transform.rotation = rotation;
				node.transform.localScale = scale * Vector3.one;

				battleModel.Model.World.SetGroup(node.transform, Group.Character);
			}
			
			// index counts only non-null skeletons.
			int index = 0;
			foreach (var skeleton in SkeletonAnimations.Where(s => s != null))
			{
				PlaySkeletonAnimation(DefaultActionName, true, index++);
				
				skeleton.AttachTimer(unit.Timer);
				// Update(0) then LateUpdate applies the stand pose and builds the mesh at once, so
				// bones and bounds already hold valid data when MakeShadow reads them.
				skeleton.Update(0);
				skeleton.LateUpdate();
			}

			foreach (var mesh in MeshRenderers.Where(m => m != null))
			{
				mesh.sortingOrder = 0;
			}
		}

		bool IsTwoForOneUnit(BattleUnit unit)
		{
			switch (unit.Entity.UnitType)
			{
				case UnitType.Player:
					return unit.Entity.Unit.IsTwoForOne;
				case UnitType.GlamourPlayer:
				case UnitType.ChoiceUnit:
					var unitResourceId = unit.Resource.GetUnitResourceId(unit.Entity);
					
					return UnitService.Instance.IsTwoForOneUnit(unitResourceId);
					
				default:
					return false;
			}
		}
		
		/// <summary>
		/// Each shadow is parented to its body's parent. A bone follower is used when the skeleton
		/// names a shadow bone; otherwise the pivot prefab is used.
		/// </summary>
		void MakeShadow(BattleUnit unit, BoneFollowerEx boneShadowPrefab, GameObject pivotShadowPrefab)
		{
			var count = IsTwoForOne ? 2 : 1;
			ShadowObjects = new GameObject[count];
			Shadows = new SpriteRenderer[count];
			FloorHeights = new float[count];
			for (int index = 0; index < count; index++)
			{
				var boneName = UnitNodeUtility.GetShadowBoneName(GetSkeletonAnimation(index));
				var useBone = !string.IsNullOrEmpty(boneName);
				ShadowObjects[index] = UnityEngine.Object.Instantiate(useBone ? 
					boneShadowPrefab.gameObject : pivotShadowPrefab, GetObject(index)?.transform.parent);
				Shadows[index] = ShadowObjects[index].transform.GetComponentInChildren<SpriteRenderer>();
				FloorHeights[index] = 0;
				
				// 投げられモブ処理
				if (!unit.Resource.HasUnitResource)
				{
					// Resizes the shadow to about half the body's width. For example, bounds width
					// 2, shadow width 1 and local x scale 1 give a factor of 0.5·1·2/1 = 1.
					var tr = Shadows[index].transform;
					// scaleはUnitNodeの大きさで決まるので補正をかける
					tr.localScale = tr.localScale * (0.5f * Shadows[index].transform.localScale.x * Bounds(index).size.x / Shadows[index].bounds.size.x);

					// スケルトンはコードから生成する影を使っているので、
					// BoneFolloweExコンポーネントが消えてしまうロジックを通していない(BoneExコンポーネントはattachedBone,floorHeightなどはnullのまま)
					// 地面の高さおよび影の高さを計算し直す(ただし魔本などのobjと影が同時に動作する感じなので、指定しすぎると影がとんでもない位置にずれる)
					if (useBone)
					{
						// ボトム
						var bottom = new Vector3(Bounds(index).center.x, Bounds(index).min.y + 0.08f * Bounds(index).size.y, Bounds(index).min.z);
						
						// カメラの位置とレイからカメラ- 地面の高さを得る
						var cameraPosition = Camera.main.transform.position;
						// Casts a ray from the camera through a point near the bottom of the body.
						var dir = (bottom - cameraPosition).normalized;
						// Distance along the ray to reach the body's depth. For example, camera z
						// −10, body z 0 and dir.z 0.5 give 20.
						var rate = (Position(index).z - cameraPosition.z) / dir.z;
						FloorHeights[index] = (cameraPosition + rate * dir).y;
					}
				}

				// A C# for loop shares one variable across iterations, so the lambdas below need
				// this copy to keep their own index.
				var i = index;
				if (useBone)
				{
					var bone = ShadowObjects[index].GetComponent<BoneFollowerEx>();
					bone.skeletonRenderer = GetSkeletonAnimation(i);
					bone.boneName = boneName;
					// Keeps the bone's x but pins y to the floor height and z just behind the
					// body, each time the follower updates.
					bone.constraint = t => t.position = new Vector3(t.position.x, FloorHeights[i], Position(i).z + 0.01f);
				}
				else
				{
					// Pivot shadows snap to FloorPosition every frame.
					ShadowObjects[index].UpdateAsObservable().Subscribe(_ => Shadows[i].transform.position = FloorPosition);
				}
			}
		}

		/// <summary>
		/// Displacement of body 0 from where MakeObjects placed it.
		/// </summary>
		public Vector3 GetMainMoveDistance()
		{
			var baseLine = InitialOrigin + OriginOffsets[0];
			return Position(0) - baseLine;
		}
		
		// 原点にいるか
		public bool IsOriginPosition(BattleUnit unit)
		{
			// The origin is re-read from the field on each call. For a two-for-one unit, both
			// bodies must match their offsets.
			var origin = battleModel.Field.GetOrigin(unit.Index);

			if (IsTwoForOne)
			{
				return IsDifferentPos(Objects[0].transform.position, origin + OriginOffsets[0]) && IsDifferentPos(Objects[1].transform.position, origin + OriginOffsets[1]);
			}
			
			return IsDifferentPos(Objects[0].transform.position, origin + OriginOffsets[0]);
		}

		/// <summary>
		/// Returns true when the positions match: y must be exactly equal, x may differ by less
		/// than 0.1, and z is ignored. For example, x values of 1.05 and 1.0 match.
		/// </summary>
		bool IsDifferentPos(Vector3 currentPos, Vector3 targetPos)
		{
			return currentPos.y == targetPos.y && System.Math.Abs(currentPos.x - targetPos.x) < widthError;
		}
	}	
}
