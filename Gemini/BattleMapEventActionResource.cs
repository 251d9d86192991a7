/*
 * Keeps a serialized list of event action descriptions as a ScriptableObject asset and turns it
 * into loaded BattleMapEventAction objects. LoadAsync loads the Exploration action effect asset
 * bundle, builds and loads each entry in list order, then unloads the bundle. One Add overload
 * takes an explicit subtype. The other fixes the subtype to Battle_StatusAbnormal and records a
 * status effect. AddTreasures bulk-adds the treasure chest move events through the first overload.
 */
using System.Collections.Generic;
using UnityEngine;
using Gemini.Config;
using Gemini.Resource;
using Spine.Unity;
using GeServerAgent.Model.Entity.Define;

namespace Gemini
{
	[CreateAssetMenu(menuName = "Gemini/BattleMapEventActionResource")]
	public class BattleMapEventActionResource : ScriptableObject
	{
		/// <summary>
		/// LoadAsync returns actions in the same order as these entries.
		/// </summary>
		[SerializeField] private List<EventActionResource> eventActionResourceIds;

		public async System.Threading.Tasks.Task<List<BattleMapEventAction>> LoadAsync()
		{
			// The bundle name comes from an empty id and the Exploration type, so one bundle
			// serves every entry while they load.
			string assetBundleName = ActionEffectConfig.GetAssetBundleName("", ActionEffectConfig.EffectType.Exploration);
			await ActionEffectManager.Instance.LoadAssetBundle(assetBundleName);

			var list = new List<BattleMapEventAction>();
			foreach (var resource in this.eventActionResourceIds)
			{
				// Entries load one at a time, each await finishing before the next starts. An
				// exception from any entry propagates out before the unload call is reached.
				list.Add(await resource.LoadAsync());
			}

			ActionEffectManager.Instance.UnloadAssetBundle(assetBundleName, true);
			return list;
		}

		public void Add(BattleMapEventActionType actionType, BattleMapEventSubType subType, string dataResourceId, string clipResourceId, string message,
			BattleMapUnitEmoteType emote = BattleMapUnitEmoteType.None,
			BattleMapUnitEmoteType loopEmote = BattleMapUnitEmoteType.None)
		{
			// Ordinary subtypes store status effect 0.
			this.eventActionResourceIds.Add(new EventActionResource(actionType, subType, 0, dataResourceId, clipResourceId, message, emote, loopEmote));
		}

		public void Add(BattleMapEventActionType actionType, BattleStatusEffect statusEffect, string dataResourceId, string clipResourceId, string message,
			BattleMapUnitEmoteType emote = BattleMapUnitEmoteType.None,
			BattleMapUnitEmoteType loopEmote = BattleMapUnitEmoteType.None)
		{
			// Every entry added here shares the Battle_StatusAbnormal subtype, so status entries
			// are told apart only by statusEffect.
			this.eventActionResourceIds.Add(new EventActionResource(actionType, BattleMapEventSubType.Battle_StatusAbnormal, statusEffect, dataResourceId, clipResourceId, message, emote, loopEmote));
		}

		[System.Serializable]
		private class EventActionResource
		{
            public BattleMapEventActionType actionType;
            public BattleMapEventSubType subType;
            public BattleStatusEffect statusEffect;
            public BattleMapUnitEmoteType emote;
            public BattleMapUnitEmoteType loopEmote;
            public string dataResourceId;
			public string clipResourceId;
            public string message;

            /// <summary>
            /// The argument order differs from Add: statusEffect comes before the resource ids, and
            /// message comes before the emotes.
            /// </summary>
            public EventActionResource(BattleMapEventActionType actionType, BattleMapEventSubType subType, BattleStatusEffect statusEffect, string dataResourceId, string clipResourceId, string message, BattleMapUnitEmoteType emote, BattleMapUnitEmoteType loopEmote = BattleMapUnitEmoteType.None)
			{
				this.actionType = actionType;
				this.subType = subType;
				this.statusEffect = statusEffect;
				this.dataResourceId = dataResourceId;
				this.clipResourceId = clipResourceId;
				this.message = message;
				this.emote = emote;
				this.loopEmote = loopEmote;
			}

            /// <summary>
            /// Builds a fresh runtime action from the stored fields on every call, then loads its
            /// effect data and clip.
            /// </summary>
            public async System.Threading.Tasks.Task<BattleMapEventAction> LoadAsync()
			{
				var action = new BattleMapEventAction(actionType, subType, statusEffect, this.message, emote, loopEmote);
				await action.LoadAsync(dataResourceId, clipResourceId);
				return action;
			}
		}

		/// <summary>
		/// Appends 23 MoveEvent entries. Add does not check for duplicates, so calling this twice
		/// adds every treasure entry again.
		/// </summary>
		public void AddTreasures()
		{
			// 経過における宝箱のアクション一覧
			var treasureNames = new string[]{
				"Params/ActionEffect_263720",	// [move_check]  宝箱が現れる （金 残り４つ）
				"Params/ActionEffect_263730",	// [move_check]  宝箱が現れる （金 残り３つ）
				"Params/ActionEffect_263740",	// [move_check]  宝箱が現れる （金 残り２つ）
				"Params/ActionEffect_263750",	// [move_check]  宝箱が現れる （金 残り１つ）
				"Params/ActionEffect_263760",	// [move_check]  宝箱が現れる （金 残り０ｃ）
				"Params/ActionEffect_264000",	// [move_check]  宝箱が現れる　（極小 残り２つ）
				"Params/ActionEffect_264010",	// [move_check]  宝箱が現れる　（極小 残り１つ）
				"Params/ActionEffect_264020",	// [move_check]  宝箱が現れる　（極小 残り０）
				"Params/ActionEffect_264030",	// [move_check]  宝箱が現れる　（小 残り４つ）
				"Params/ActionEffect_264040",	// [move_check]  宝箱が現れる　（小 残り３つ）
				"Params/ActionEffect_264050",	// [move_check]  宝箱が現れる　（小 残り２つ）
				"Params/ActionEffect_264060",	// [move_check]  宝箱が現れる　（小 残り１つ）
				"Params/ActionEffect_264070",	// [move_check]  宝箱が現れる　（小 残り０）
				"Params/ActionEffect_266070",	// [move_check]  宝箱が現れる　（赤箱）
				"Params/ActionEffect_266080",	// [move_check]  宝箱が現れる　（青箱 残り２つ）
				"Params/ActionEffect_266090",	// [move_check]  宝箱が現れる　（青箱 残り１つ）
				"Params/ActionEffect_266100",	// [move_check]  宝箱が現れる　（青箱 残り０）
				"Params/ActionEffect_266110",	// [move_check]  宝箱が現れる　（金箱）
				"Params/ActionEffect_266120",	// [move_check]  宝箱が現れる　（黒箱）
				"Params/ActionEffect_266130",	// [move_check]  宝箱が現れる　（赤箱とエネミー）
				"Params/ActionEffect_266150",	// [move_check]  宝箱が現れる　（金色の箱 残り２個）
				"Params/ActionEffect_266160",	// [move_check]  宝箱が現れる　（金宝箱 残り１つ）
				"Params/ActionEffect_266170",	// [move_check]  宝箱が現れる　（金宝箱 残り０）
			};


			// Each subtype is paired with the resource path at the same index in treasureNames,
			// for example Move_BoxSmall4 with treasureNames[8].
			var subTypes = new( BattleMapEventSubType subType, string name)[]{
				(BattleMapEventSubType.Move_BoxHugeGold4, treasureNames[0]),
				(BattleMapEventSubType.Move_BoxHugeGold3, treasureNames[1]),
				(BattleMapEventSubType.Move_BoxHugeGold2, treasureNames[2]),
				(BattleMapEventSubType.Move_BoxHugeGold1, treasureNames[3]),
				(BattleMapEventSubType.Move_BoxHugeGold0, treasureNames[4]),
				(BattleMapEventSubType.Move_BoxMinimum2, treasureNames[5]),
				(BattleMapEventSubType.Move_BoxMinimum1, treasureNames[6]),
				(BattleMapEventSubType.Move_BoxMinimum0, treasureNames[7]),
				(BattleMapEventSubType.Move_BoxSmall4, treasureNames[8]),
				(BattleMapEventSubType.Move_BoxSmall3, treasureNames[9]),
				(BattleMapEventSubType.Move_BoxSmall2, treasureNames[10]),
				(BattleMapEventSubType.Move_BoxSmall1, treasureNames[11]),
				(BattleMapEventSubType.Move_BoxSmall0, treasureNames[12]),
				(BattleMapEventSubType.Move_BoxEnchantRed, treasureNames[13]),
				(BattleMapEventSubType.Move_BoxEnchantBlue2, treasureNames[14]),
				(BattleMapEventSubType.Move_BoxEnchantBlue1, treasureNames[15]),
				(BattleMapEventSubType.Move_BoxEnchantBlue0, treasureNames[16]),
				(BattleMapEventSubType.Move_BoxGold, treasureNames[17]),
				(BattleMapEventSubType.Move_BoxBlack, treasureNames[18]),
				(BattleMapEventSubType.Move_BoxEnchantRedEnemy, treasureNames[19]),
				(BattleMapEventSubType.Move_BoxEnchantGold2, treasureNames[20]),
				(BattleMapEventSubType.Move_BoxEnchantGold1, treasureNames[21]),
				(BattleMapEventSubType.Move_BoxEnchantGold0, treasureNames[22]),
			};

			foreach ((BattleMapEventSubType subType, string name) in subTypes)
			{
				// Only the effect data id is given. The clip id and message are null, and both
				// emotes are passed as enum value 0, so LoadAsync loads effect data but no clip
				// for these entries.
				Add(BattleMapEventActionType.MoveEvent, subType, name, null, null, 0, 0);
			}
		}
	}
}
