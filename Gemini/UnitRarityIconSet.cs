/*
 * An asset that maps rarity and battle attribute to sprite names in the shared icon atlas, and
 * builds unit icons from a prefab. MakeIcon instantiates the prefab under a parent and fills it
 * through SetIcon. It then scales the copy so that the prefab's width matches the requested size.
 * One SetIcon takes a ready sprite with rarity and attribute. The other looks up the icon resource
 * by unit id and loads the face image lazily. Back and frame images are hidden whenever no sprite
 * exists for the rarity.
 */
using static GeServerAgent.ServerProvider;
using GeServerAgent.Model.Entity.Define;
using Gemini.Resource.Cache;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini {
	[CreateAssetMenu( menuName = "Gemini/UnitRarityIconSet" )]
	public class UnitRarityIconSet : ScriptableObject {
		[SerializeField]
		UnitRarityIcon UnitRarityIconPrefab;

		/// <summary>
		/// A rarity outside the five cases returns null. isPlus appends "_p", so SR with isPlus
		/// gives the srframe name ending in "_p".
		/// </summary>
		public Sprite GetFrame(Rarity rarity, bool isPlus = false) {
			string name;
			switch(rarity) {
				case Rarity.N:
					name = "common_iconcharacter_Button_frame_nframe";
					break;
				case Rarity.R:
					name = "common_iconcharacter_Button_frame_rframe";
					break;
				case Rarity.SR:
					name = "common_iconcharacter_Button_frame_srframe";
					break;
				case Rarity.SSR:
					name = "common_iconcharacter_Button_frame_ssrframe";
					break;
				case Rarity.UR:
					name = "common_iconcharacter_Button_frame_urframe";
					break;
				default:
					return null;
			}

			if(isPlus)
				name += "_p";

			return SingletonMonoBehaviour<SpriteAtlasCache>.Instance.IconAtlas.GetSprite(name);
		}

		/// <summary>
		/// N and R share the R frame name. There is no plus variant, and a rarity outside the cases
		/// returns null.
		/// </summary>
		public Sprite GetAccessoryUnitFrame(Rarity rarity) {
			string name;
			switch (rarity) {
				case Rarity.N:
					name = "accessory_unit_Rframe";
					break;
				case Rarity.R:
					name = "accessory_unit_Rframe";
					break;
				case Rarity.SR:
					name = "accessory_unit_SRframe";
					break;
				case Rarity.SSR:
					name = "accessory_unit_SSRframe";
					break;
				case Rarity.UR:
					name = "accessory_unit_URframe";
					break;
				default:
					return null;
			}

			return SingletonMonoBehaviour<SpriteAtlasCache>.Instance.IconAtlas.GetSprite(name);
		}
		
		/// <summary>
		/// N has no battle frame and returns null, as does any rarity outside the cases; isPlus
		/// appends "_p" as in GetFrame.
		/// </summary>
		public Sprite GetBattleFrame(Rarity rarity, bool isPlus = false) {
			string name;
			switch(rarity) {
				case Rarity.R:
					name = "common_iconcharacter_Button_battle_rframe";
					break;
				case Rarity.SR:
					name = "common_iconcharacter_Button_battle_srframe";
					break;
				case Rarity.SSR:
					name = "common_iconcharacter_Button_battle_ssrframe";
					break;
				case Rarity.UR:
					name = "common_iconcharacter_Button_battle_urframe";
					break;
				case Rarity.N:
				default:
					return null;
			}

			if(isPlus)
				name += "_p";

			return SingletonMonoBehaviour<SpriteAtlasCache>.Instance.IconAtlas.GetSprite(name);
		}

		public Sprite GetBack(Rarity rarity, bool isPlus = false) {
			string name;
			switch(rarity) {
				case Rarity.N:
					name = "common_iconcharacter_Button_background_nbg";
					break;
				case Rarity.R:
					name = "common_iconcharacter_Button_background_rbg";
					break;
				case Rarity.SR:
					name = "common_iconcharacter_Button_background_srbg";
					break;
				case Rarity.SSR:
					name = "common_iconcharacter_Button_background_ssrbg";
					break;
				case Rarity.UR:
					name = "common_iconcharacter_Button_background_urbg";
					break;
				default:
					return null;
			}

			return SingletonMonoBehaviour<SpriteAtlasCache>.Instance.IconAtlas.GetSprite(name);
		}

		/// <summary>
		/// Unlisted attributes fall back to the none icon, so a name is chosen for every input.
		/// </summary>
		public Sprite GetElemental(BattleAttribute battleAttribute) {
			string name;
			switch(battleAttribute) {
				case BattleAttribute.None:
					name = "common_iconcharacter_Button_type_none";
					break;
				case BattleAttribute.Fire:
					name = "common_iconcharacter_Button_type_fire";
					break;
				case BattleAttribute.Wind:
					name = "common_iconcharacter_Button_type_wind";
					break;
				case BattleAttribute.Stone:
					name = "common_iconcharacter_Button_type_stone";
					break;
				case BattleAttribute.Water:
					name = "common_iconcharacter_Button_type_water";
					break;
				case BattleAttribute.Light:
					name = "common_iconcharacter_Button_type_light";
					break;
				case BattleAttribute.Darkness:
					name = "common_iconcharacter_Button_type_darkness";
					break;
				default:
					name = "common_iconcharacter_Button_type_none";
					break;
			}
			return SingletonMonoBehaviour<SpriteAtlasCache>.Instance.IconAtlas.GetSprite(name);
		}


		public UnitRarityIcon MakeIcon(Transform parent, long unitId, int variationNumber, float size) {
			var icon = Instantiate( UnitRarityIconPrefab, parent );

			// 位置は決まっているのでイニシャライザからセットする
			SetIcon( icon, unitId, variationNumber );

			// The scale is the requested size over the prefab's width. For example, a 100-wide
			// prefab and a size of 80 give a uniform scale of 0.8.
			float prefabImageWidth = UnitRarityIconPrefab.GetComponent<RectTransform>().rect.width;
			icon.GetComponent<RectTransform>().SetLocalScale( size/ prefabImageWidth );

			return icon;
		}

		public UnitRarityIcon MakeIcon(Transform parent, Sprite unit, Rarity rarity, BattleAttribute elemental, float size) {
			var icon = Instantiate( UnitRarityIconPrefab, parent );

			// 位置は決まっているのでイニシャライザからセットする
			SetIcon( icon, unit, rarity, elemental, false );

			float prefabImageWidth = UnitRarityIconPrefab.GetComponent<RectTransform>().rect.width;
			icon.GetComponent<RectTransform>().SetLocalScale( size/ prefabImageWidth );

			return icon;
		}


		/// <summary>
		/// Back and frame objects are shown only when their sprite is non-null. The elemental and
		/// unit sprites are assigned as given.
		/// </summary>
		public void SetIcon(UnitRarityIcon icon, Sprite unit, Rarity rarity, BattleAttribute elemental, bool isPlus = false) {
			icon.backImage.sprite = GetBack( rarity );
			icon.frameImage.sprite = GetFrame( rarity, isPlus );
			icon.backImage.gameObject.SetActive( icon.backImage.sprite != null );
			icon.frameImage.gameObject.SetActive( icon.frameImage.sprite != null );
			icon.elementalIcon.sprite = GetElemental( elemental );
			icon.unitIcon.sprite = unit;
		}

		/// <summary>
		/// If no icon resource exists for the unit, the icon is left unchanged. The frame here is
		/// always the non-plus variant.
		/// </summary>
		public void SetIcon(UnitRarityIcon icon, long unitId, int variationNumber) {
			var resource = GeServerAgent.ServerProvider.Model.Unit.FindIconResouce( unitId );
			if( resource == null) {
				return;
			}
			icon.backImage.sprite = GetBack( resource.Rarity );
			icon.frameImage.sprite = GetFrame( resource.Rarity );
			icon.backImage.gameObject.SetActive( icon.backImage.sprite != null );
			icon.frameImage.gameObject.SetActive( icon.frameImage.sprite != null );
			icon.elementalIcon.sprite = GetElemental( resource.BattleAttribute );

			// The face sprite arrives later through LazyLoadTo; the completion callback does
			// nothing.
			UnitFaceImageSetting.CreateInstance(unitId, variationNumber).LazyLoadTo(icon.unitIcon, true, _ => { });
		}
	}
}
