/*
 * Holds the parameters of one battle-map event presentation, and after LoadAsync also the action
 * effect data and sound effect clip it uses. The constructor only stores values, so Data and Clip
 * stay null until LoadAsync fills them.
 */
using UnityEngine;
using UnityEngine.Video;
using Gemini.Config;
using Gemini.Resource;
using GeServerAgent.Model.Entity.Define;
using Spine;
using Gemini.Resource.Sound;

namespace Gemini
{
	public class BattleMapEventAction
	{
		public BattleMapEventActionType EventActionType { get; private set; }
		public BattleMapEventSubType EventSubType { get; private set; }
		public BattleStatusEffect StatusEffect { get; private set; }
		public string Message { get; private set; }
		public BattleMapUnitEmoteType Emote { get; private set; }
		public BattleMapUnitEmoteType LoopEmote { get; private set; }

		public ActionEffectData Data { get; private set; }
		public AudioClip Clip { get; private set; }

		/// <param name="eventActionType">演出種別</param>
		/// <param name="eventSubType">演出サブタイプ</param>
		/// <param name="statusEffect">ステータス</param>
		/// <param name="message">演出完了後に表示するメッセージ。空だと表示されない</param>
		/// <param name="emote">演出中に表示する吹き出しアイコン。なしの場合は表示されない</param>
		public BattleMapEventAction(BattleMapEventActionType eventActionType, BattleMapEventSubType eventSubType, BattleStatusEffect statusEffect, string message, BattleMapUnitEmoteType emote, BattleMapUnitEmoteType loopEmote)
		{
			this.EventActionType = eventActionType;
			this.EventSubType = eventSubType;
			this.StatusEffect = statusEffect;
			this.Message = message;
			this.Emote = emote;
			this.LoopEmote = loopEmote;
		}

		public async System.Threading.Tasks.Task LoadAsync(string dataResourceId,string clipResourceId)
		{
			// Each resource loads only when its id is non-empty, so a null or empty id leaves the
			// matching property null. Effect data is loaded as an Exploration effect and the clip
			// as a system sound effect.
			if (!string.IsNullOrEmpty(dataResourceId))
			{
				this.Data = await ActionEffectSetting.CreateInstance(dataResourceId, ActionEffectConfig.EffectType.Exploration).Load(false);
			}
			if (!string.IsNullOrEmpty(clipResourceId))
			{
				this.Clip = AudioManager.Instance.LoadSystemSe(clipResourceId);
			}
		}
	}
}
