/*
 * Sets a quest-map zone icon's sprite from a cached sprite atlas, using the zone entity's icon
 * resource id with ".png" removed as the sprite name. It also exposes that entity and a world
 * position for the zone's name label. A helper finds a sprite by exact name in an array and
 * packages its sprite, texture and texture rectangle.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Area;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using Gemini.UI;
using UniRx;
using UnityEngine;

namespace Gemini
{
	/// <summary>
	/// クエスト地図のエリアゾーンアイコンコンポーネント
	/// </summary>
	public class QuestMapAreaZoneIcon : MonoBehaviour
	{
		/// <summary>
		/// Groups a sprite with its texture and its rectangle within that texture.
		/// </summary>
		public class AreaIconInfo
		{
			public Sprite Sprite { get; set; }
			public Texture Texture { get; set; }

			public Rect Rect { get; set; }
		}

		[SerializeField]
		SpriteRenderer spriteRenderer;

		/// <summary>
		/// エリアゾーンエンティティ
		/// </summary>
		public AreaZoneEntity Entity { get; private set; }

		/// <summary> ゾーン名の座標 </summary>
		[SerializeField]
		Transform namePosition;

		/// <summary> ゾーン名の座標 </summary>
		public Vector3 NamePosition => namePosition.transform.position;

		CalcSpriteAtlasTextureOffset _calc = new CalcSpriteAtlasTextureOffset();

		/// <summary>
		/// エンティティを渡して、表示内容を初期化
		/// </summary>
		/// <param name="zone"></param>
		public void InitializeAsync( AreaZoneEntity zone )
		{
			// Entity is stored before the sprite lookup, so it is set even when no sprite is
			// found; other layers read its ZoneNumber, Name and ZoneId.
			Entity = zone;
			// Every ".png" occurrence is removed, so "abc.png" becomes "abc", which is the name
			// looked up in the atlas.
			var areaName = zone.IconResourceId.ToString().Replace(".png", "");
			Sprite sprite=SingletonMonoBehaviour<SpriteAtlasCache>.Instance.QuestMapIconAtlas.GetSprite( areaName );
			// When the atlas has no sprite of that name, the renderer keeps the prefab's sprite.
			if (sprite != null)
			{
				spriteRenderer.sprite = sprite;
			}
		}
		/// <summary>
		/// Returns the first sprite whose name matches exactly; with no match or an empty array it
		/// returns an AreaIconInfo with null Sprite and Texture and a default Rect.
		/// </summary>
		AreaIconInfo GenerateIconInfo(string searchName, Sprite[] spriteArr)
		{
			foreach (var sprite in spriteArr)
			{
				if (sprite.name == searchName)
				{
					Rect latestRect = sprite.textureRect;
					Rect rect = new Rect() { x = latestRect.x, y = latestRect.y, width = latestRect.width, height = latestRect.height };
					return new AreaIconInfo() { Sprite = sprite, Texture = sprite.texture, Rect = rect };
				}
			}
            return new AreaIconInfo();
		}
    }
}
