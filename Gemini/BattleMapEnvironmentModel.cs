/*
 * Holds one material whose shader properties (lighting, ambient, tint colour, RGB gains, HSV)
 * define the battle-map environment, and mirrors every change onto per-skeleton material copies.
 * GetData and SetData convert between those properties and BattleMapData.EnvironmentData.
 * SetEnvironment writes a value everywhere, and ChangeEnvironment feeds it blended values over
 * time through a SequentialStream. A skeleton follows environment changes only after ApplyMaterial
 * has cloned and registered its material.
 */
using Gemini.Config;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using Spine.Unity;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Gemini
{
	public class BattleMapEnvironmentModel : MonoBehaviour, ISceneModel
	{
		[SerializeField]
		private Material envMaterial = null;
		public Material EnvMaterial => envMaterial;

		private List<SkMaterial> skMaterials = new List<SkMaterial>();
		SequentialStream sequential = new SequentialStream();


		public void ResetEnvironment()
		{
			sequential.Stop();
			// Applies a freshly constructed EnvironmentData, so the reset values are whatever that
			// type's defaults are.
			SetEnvironment( new BattleMapData.EnvironmentData());
		}

		/// <summary>
		/// Every field is blended on its own, and Mathf.Lerp clamps t to 0..1. For example,
		/// lighting 0.2 to 1.0 gives 0.6 at t = 0.5 and still 1.0 at t = 1.5.
		/// </summary>
		private BattleMapData.EnvironmentData Lerp( BattleMapData.EnvironmentData from, BattleMapData.EnvironmentData to, float t )
		{
			return new BattleMapData.EnvironmentData
			{
				lighting = Mathf.Lerp( from.lighting, to.lighting, t ),
				ambient = Mathf.Lerp( from.ambient, to.ambient, t ),
				red = Mathf.Lerp( from.red, to.red, t ),
				green = Mathf.Lerp( from.green, to.green, t ),
				blue = Mathf.Lerp( from.blue, to.blue, t ),
				alpha = Mathf.Lerp( from.alpha, to.alpha, t ),
				gainR = Mathf.Lerp( from.gainR, to.gainR, t ),
				gainG = Mathf.Lerp( from.gainG, to.gainG, t ),
				gainB = Mathf.Lerp( from.gainB, to.gainB, t ),
				h = Mathf.Lerp( from.h, to.h, t ),
				s = Mathf.Lerp( from.s, to.s, t ),
				v = Mathf.Lerp( from.v, to.v, t )
			};
		}

		private BattleMapData.EnvironmentData GetData( Material mat )
		{
			var data = new BattleMapData.EnvironmentData();
			data.lighting = mat.GetFloat("_Lighting");
			data.ambient  = mat.GetFloat("_Ambient");

			// The four tint channels live in the single _Color property, which SetData rebuilds
			// from red, green, blue and alpha.
			var color = mat.GetColor( "_Color" );
			data.red = color.r;
			data.green = color.g;
			data.blue = color.b;
			data.alpha = color.a;
			
			data.gainR = mat.GetFloat("_GainR");
			data.gainG = mat.GetFloat("_GainG");
			data.gainB = mat.GetFloat("_GainB");

			data.h = mat.GetFloat("_H");
			data.s = mat.GetFloat("_S");
			data.v = mat.GetFloat("_V");
			return data;
		}

		private void SetData( Material mat, BattleMapData.EnvironmentData d )
		{
			mat.SetFloat("_Lighting", d.lighting );
			mat.SetFloat("_Ambient", d.ambient );

			mat.SetColor("_Color", new Color(d.red,d.green,d.blue,d.alpha));

			mat.SetFloat("_GainR", d.gainR );
			mat.SetFloat("_GainG", d.gainG );
			mat.SetFloat("_GainB", d.gainB );

			mat.SetFloat("_H", d.h );
			mat.SetFloat("_S", d.s );
			mat.SetFloat("_V", d.v );
		}

		public BattleMapData.EnvironmentData GetEnvironment()
		{
			return GetData(envMaterial);
		}

		public void SetEnvironment( BattleMapData.EnvironmentData d )
		{
			SetData( envMaterial, d );
			// Unity's overloaded null check makes destroyed components equal null, and each entry
			// has only one owner set, so entries whose owner was destroyed are dropped before
			// writing.
			skMaterials.RemoveAll( m => m.skeleton == null && m.graphic == null );
			foreach( var m in skMaterials )
			{
				SetData( m.material, d );
			}
		}

		public void ChangeEnvironment( BattleMapData.EnvironmentData to, float time, TimeNode timer )
		{
			sequential.Stop();

			// Read at call time, so interrupting a transition starts the next one from the partly
			// blended values, not the previous target.
			var from = GetData(envMaterial);

			sequential.Run(() => 
			{
				// Each blended value goes through SetEnvironment, so tracked skeleton copies
				// follow the transition as well as envMaterial.
				return CoroutineUtil.Move<BattleMapData.EnvironmentData>(
					d => SetEnvironment(d), 
					t => Lerp(from,to,t),
					time,() => timer.Delta);
			});
		}

		/// <summary>
		/// Returns without tracking anything if the renderer or its shared material is missing. The
		/// shared material is cloned rather than edited, and the clone takes envMaterial's shader
		/// so the written property names exist on it. It is registered as an override keyed by the
		/// original, so Spine renders the clone in its place.
		/// </summary>
		public void ApplyMaterial(SkeletonAnimation skeleton)
		{
			var meshRenderer = skeleton.GetComponent<MeshRenderer>();
			if ( null == meshRenderer || null == meshRenderer.sharedMaterial )
			{
				return;
			}

			var material = Object.Instantiate(meshRenderer.sharedMaterial);
			material.shader = envMaterial.shader;

			SetData( material, GetData(envMaterial) );


			skeleton.CustomMaterialOverride.Add( meshRenderer.sharedMaterial, material );
			skMaterials.Add( new SkMaterial(skeleton, material));
		}

		/// <summary>
		/// Unlike the SkeletonAnimation overload, no override is registered; the copy is set as
		/// the graphic's material and tracked for later updates.
		/// </summary>
		public void ApplyMaterial(SkeletonGraphic skeleton)
		{
			if ( null == skeleton.material )
			{
				return;
			}

			var material = Object.Instantiate(skeleton.material);
			material.shader = envMaterial.shader;

			SetData( material, GetData(envMaterial) );


			skeleton.material = material;
			skMaterials.Add( new SkMaterial(skeleton, material));
		}

		/// <summary>
		/// Exactly one of skeleton or graphic is set, chosen by the constructor used.
		/// </summary>
		private class SkMaterial
		{
			public SkeletonAnimation skeleton = null;
			public SkeletonGraphic graphic = null;
			public Material material = null;

			public SkMaterial( SkeletonAnimation sk, Material mat)
			{
				this.skeleton = sk;
				this.material = mat;
			}

			public SkMaterial( SkeletonGraphic g, Material mat)
			{
				this.graphic = g;
				this.material = mat;
			}
		}

		/// <summary>
		/// Scene start resets the environment; Finalize and Load do nothing.
		/// </summary>
		public void Initialize(SceneModel model)
		{
			ResetEnvironment();
		}

		public void Finalize(SceneModel model)
		{
		}
		public void Load(SceneModel model)
		{
		}
	}
}
