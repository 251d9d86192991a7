/*
 * Editor-created asset holding the monster-settings list and map-data list edited in the
 * inspector, plus two context-menu entries on the asset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Gemini
{
	[CreateAssetMenu(menuName = "GeminiSTG/ShootingLoaderData")] 
	public class ShootingLoadData : ScriptableObject 
	{
		[ContextMenu("LoadMonsterSettings")] 
		public void AllBrowseMonsterSettings()
		{
		}

		[ContextMenu("LoadMapData")] 
		public void AllBrowseMapData()
		{
		}

		[Header ("モンスター一覧")]
		[SerializeField] public List<ShootingMonsterSettings> monsterSettingList = new List<ShootingMonsterSettings>();
		[Header ("マップ一覧")]
		[SerializeField] public List<ShootingMapData> mapDataList = new List<ShootingMapData>();
	}
}
