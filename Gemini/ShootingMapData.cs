/*
 * Per-stage asset holding the next stage, group, difficulty, scenario ids, BGM path and monster
 * spawn schedule. ShootingManager.SetStageInfo reads it, and takes the BGM path and hard flag from
 * here even when server data exists.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Gemini
{
	[CreateAssetMenu(menuName = "GeminiSTG/ShootingMapData")] 
	public class ShootingMapData : ScriptableObject 
	{
		[Serializable]
		public class STGMonster
		{
			[Header ("出現するモンスターのID")]
			public long monsterId;
			[Header ("出現時のY座標")]
			public float positionY;
			[Header ("出現する時間 (秒)")]
			public float spawnTime;
			[Header ("ボスか（ボスなら撃破時にステージクリアになる）")]
			public bool isBoss;
		}

		[Header ("ステージID 他と重複しない事")]
		[SerializeField] public long stageId;
		[Header ("次のステージID 未入力なら最終ステージになる")]
		[SerializeField] public long nextStageId = 0;
		[Header ("ステージのグループID")]
		[SerializeField] public int stageGroupId;
		[Header ("ハードステージか")]
		[SerializeField] public bool isHardStage = false;
		[Header ("ステージ開始前のシナリオID ※開発中のみ有効")]
		[SerializeField] public string StageBeforeScenarioId = "Event/20181017/ep01";
		[Header ("ステージクリア後のシナリオID ※開発中のみ有効")]
		[SerializeField] public string StageAfterScenarioId = "Event/20181017/ep01";
		[Header ("ステージのBGM")]
		[SerializeField] public string stageBgmPath = "bgm_118.mp3";
		[Header ("出現するモンスター一覧")]
		[SerializeField] public List<STGMonster> monsterList = new List<STGMonster>();

		/// <summary>
		/// Returns the list field itself, so a caller that edits it changes this asset's list.
		/// </summary>
		public List<STGMonster> GetStageMonster()
		{
			return monsterList;
		}
	}
}
