/*
 * Drives one enemy's battle status panel: name, level, element icon, an HP gauge, a segmented
 * burst gauge with its max-effect animation, and a row of status effect icons. The prefab carries
 * three parallel gauge sets (normal, boss, big boss). Initialize picks the HP slider by map enemy
 * type and builds a CurrentEnemy that bundles the matching burst set; later calls act only through
 * activeHpSlider and currentEnemy. SetBurst records the new raw value and hands a possibly capped
 * value to the burst slider, whose GaugeEffectAction calls SwitchImageColor back to move the
 * orange fill, place the effect and fire animator triggers. SetVisible, SetHP, SetBurst and the
 * effect methods all read state that Initialize sets.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Gemini
{
	public class BattleEnemyStatusPanel : MonoBehaviour
	{
		[SerializeField]
		Text unitNameText = null;

		[SerializeField]
		Text levelText = null;

		[SerializeField]
		RectTransform hpSliderLayout = null;
		[SerializeField]
		GameObject normalEnemy = null;
		[SerializeField]
		BattleHpGauge hpSlider = null;
		[SerializeField]
		BattleHpGauge burstSlider = null;
		[SerializeField]
		RectTransform burstGaugePartitionParent = null;
		[SerializeField]
		RectTransform burstFillRect = null;
		[SerializeField]
		RectTransform burstGaugeYellowRect = null;
		[SerializeField]
		RectTransform burstGaugeOrangeRect = null;
		[SerializeField]
		Animator burstMaxEffect = null;
		[SerializeField]
		GameObject bossEnemy = null;
		[SerializeField]
		BattleHpGauge bossHpSlider = null;
		[SerializeField]
		BattleHpGauge bossBurstSlider = null;
		[SerializeField]
		RectTransform bossBurstGaugePartitionParent = null;
		[SerializeField]
		RectTransform bossBurstFillRect = null;
		[SerializeField]
		RectTransform bossBurstGaugeYellowRect = null;
		[SerializeField]
		RectTransform bossBurstGaugeOrangeRect = null;
		[SerializeField]
		Animator bossBurstMaxEffect = null;
		[SerializeField]
		GameObject bigBossEnemy = null;
		[SerializeField]
		BattleHpGauge bigBossHpSlider = null;
		[SerializeField]
		BattleHpGauge bigBossBurstSlider = null;
		[SerializeField]
		RectTransform bigBossBurstGaugePartitionParent = null;
		[SerializeField]
		RectTransform bigBossBurstFillRect = null;
		[SerializeField]
		RectTransform bigBossBurstGaugeYellowRect = null;
		[SerializeField]
		RectTransform bigBossBurstGaugeOrangeRect = null;
		[SerializeField]
		Animator bigBossBurstMaxEffect = null;
		[SerializeField]
		private Image elemental = null;

		/// <summary>
		/// Number of burst gauge segments, copied from BurstGageMaxCount in Initialize; it sets the
		/// divider count and the segment width 1/maxCount used in SwitchImageColor.
		/// </summary>
		private int maxCount = 0;

		[SerializeField]
		private GameObject info = null;

		[SerializeField]
		private Image[] statusEffects = new Image[3];

		[SerializeField]
		private Text statusEffectLast = null;

		[SerializeField]
		private QueueImageScroller statusEffectTextScroller = null;

		[SerializeField]
		Button infoButton = null;

		/// <summary>
		/// HP slider chosen in Initialize from the three sets; SetHP and the divider sizing read
		/// only this one.
		/// </summary>
		BattleHpGauge activeHpSlider;

		/// <summary>
		/// Per-panel copy of the effect image's material, owned by this panel and destroyed in
		/// OnDestroy.
		/// </summary>
		Material effectMaterial = null;

		// ゲージ分けられている線
		[SerializeField]
		Image burstGaugeLine = null;

		/// <summary>
		/// Whole segments filled when SwitchImageColor last placed the effect; PlayRoopAnimation
		/// compares it with maxCount.
		/// </summary>
		int currentBurstGauge = 0;
		/// <summary>
		/// Raw burst value last applied by SwitchImageColor; SetBurst compares each new value with
		/// it to tell rising from falling.
		/// </summary>
		decimal beforeBurstGaugeValue = 0M;
		/// <summary>
		/// Raw value from the latest SetBurst, before CorrectGageValue.
		/// </summary>
		decimal currentBurstGaugeValue = 0M;
		/// <summary>
		/// Value actually sent to the burst slider after CorrectGageValue.
		/// </summary>
		decimal drawnBurstGaugeValue = 0M;
		/// <summary>
		/// Animator trigger names used on the burst max effect.
		/// </summary>
		private readonly string waitState = "WaitTrigger";
        private readonly string oneShotState = "OneShotTrigger";
		private readonly string roopState = "RoopTrigger";
		private CurrentEnemy currentEnemy;
		/// <summary>
		/// Set by SetBurst and cleared by SwitchImageColor, so the effect placement runs once per
		/// SetBurst call.
		/// </summary>
		private bool isFirst = true;

		/// <summary>
		/// Order matters: currentEnemy must exist before SetBurst(0f), and maxCount must be set
		/// before InitializeEnemyBurstGauge draws the dividers. SetBurst(0f) runs before
		/// SwitchImageColor is hooked up, so it leaves the fill hidden, fires the wait trigger and
		/// zeroes the slider without reaching SwitchImageColor.
		/// </summary>
		public void Initialize(BattleModel battle, BattleUnit data, Sprite elementalIcon, SceneModel model, Action<SceneModel, BattleUnit> changeTargetEnemy, bool isAllBossHpSlider)
		{
			unitNameText.text = data.UnitName;
			levelText.text = "Lv." + data.Entity.Level;
			elemental.sprite = elementalIcon;

			switch (battle.EnemyType)
			{
				case GeServerAgent.Model.Entity.Define.BattleMapEnemyType.NORMAL_MAP:
					activeHpSlider = hpSlider;
					break;
				case GeServerAgent.Model.Entity.Define.BattleMapEnemyType.BOSS_RUSH:
					// In a boss rush, bosses use the boss slider, and so does every enemy when
					// isAllBossHpSlider is set; CurrentEnemy applies the same rule so the burst
					// set matches.
					activeHpSlider = isAllBossHpSlider || data.Entity.IsBoss ? bossHpSlider : hpSlider;
					break;
				case GeServerAgent.Model.Entity.Define.BattleMapEnemyType.BIG_BOSS:
					activeHpSlider = bigBossHpSlider;
					break;
				case GeServerAgent.Model.Entity.Define.BattleMapEnemyType.REAL_BIG_BOSS:
					activeHpSlider = data.Entity.IsBoss ? bigBossHpSlider : hpSlider; //本当は無いよ
				break;
			}
			currentEnemy = new CurrentEnemy (battle.EnemyType, this, data, isAllBossHpSlider);
			// The fill starts hidden; SetBurst shows it once a value above 0 arrives.
			currentEnemy.burstGaugeFillRect.gameObject.SetActive (false);
			SetBurst (0f);

			var image = currentEnemy.anim.gameObject.GetComponent<Image> ();
			// マテリアルの複製
			effectMaterial = GameObject.Instantiate (image.material);
			// With the copy assigned, changes to this effect's material do not reach other images
			// sharing the original.
			image.material = effectMaterial;

			maxCount = data.BurstGageMaxCount;
			InitializeEnemyBurstGauge ();
			// エフェクトのon/offでの切り替わりのタイミング根拠を指定
			currentEnemy.burstSlider.GaugeEffectAction = SwitchImageColor;
			currentEnemy.burstSlider.ChangeTheSpeed (0.2f, 0.2f, 0.75f, 1f);

			// Only the enemy group and HP slider matching activeHpSlider stay active; the other
			// two sets are hidden.
			normalEnemy.gameObject.SetActive(hpSlider == activeHpSlider);
			bossEnemy.gameObject.SetActive(bossHpSlider == activeHpSlider);
			bigBossEnemy.gameObject.SetActive(bigBossHpSlider == activeHpSlider);

			hpSlider.gameObject.SetActive(hpSlider == activeHpSlider);
			bossHpSlider.gameObject.SetActive(bossHpSlider == activeHpSlider);
			bigBossHpSlider.gameObject.SetActive(bigBossHpSlider == activeHpSlider);
			// Starts from the current HP ratio, e.g. 300 of 1200 HP gives 0.25.
			activeHpSlider.ResetValue((float)data.HP / (float)data.MaxHp);
			SetStatusEffects(Enumerable.Empty<Sprite>());

			// A tap retargets this enemy through the caller's callback; a long press opens the
			// status effect dialog for it.
			infoButton.OnClick(_ => {
				changeTargetEnemy(model, data);
			});
			infoButton.OnLongClick(_ => {
				battle.View.ShowStatusEffectDialog(data);
			});
		}

		/// <summary>
		/// Dividers are sized from the active HP slider's rect, not the burst slider's, so they
		/// take that rect's width and height.
		/// </summary>
		void InitializeEnemyBurstGauge()
		{
			// サイズ取得
			var param = activeHpSlider.transform as RectTransform;
			float width = param.sizeDelta.x;
			float height = param.sizeDelta.y;

			// 分割線の設定
			SetBurstGaugeLine (width, height, currentEnemy.burstGaugePartitionRect);
		}

		/// <summary>
		/// info shows only when visible and not hpBarOnly, and the HP layout follows visible; the
		/// burst slider depends only on hpBarOnly, so SetVisible(false) alone leaves it active.
		/// </summary>
		public void SetVisible(bool visible, bool hpBarOnly = false)
		{
			info.SetActive(visible && !hpBarOnly);
			hpSliderLayout.gameObject.SetActive(visible);
			currentEnemy.burstSlider.gameObject.SetActive(!hpBarOnly);
		}

		/// <summary>
		/// Switches the burst slider to (10f, 10f, ...) speed; the next SetBurst sets its own speed
		/// again.
		/// </summary>
		public void CorrectBurstGageMax()
		{
			currentEnemy.burstSlider.ChangeTheSpeed (10f, 10f, 0.75f, 1f);
		}

		/// <summary>
		/// Restarts the loop effect only when the last placement found the gauge full, i.e.
		/// currentBurstGauge reached maxCount.
		/// </summary>
		public void PlayRoopAnimation()
		{
			if (maxCount <= currentBurstGauge) {
				currentEnemy.anim.SetTrigger (roopState);
			}
		}

		/// <summary>
		/// Float division: a maxHp of 0 gives infinity or NaN rather than an exception.
		/// </summary>
		public void SetHP(float hp, float maxHp)
		{
			var value = hp / maxHp;
			activeHpSlider.Value = value;
		}

		/// <summary>
		/// Falling values use speed (1f, 1f, ...) and rising or equal ones (0.2f, 0.2f, ...),
		/// judged against the raw value last applied by SwitchImageColor. Values from
		/// GaugeAdjustment up to just below 1 are drawn at GaugeAdjustment: on a normal enemy 0.98
		/// is drawn at 0.96, while 1.0 stays 1.0.
		/// </summary>
		public void SetBurst(float burstValue)
		{
			currentBurstGaugeValue = (decimal)burstValue;
			burstValue = CorrectGageValue (burstValue);
			drawnBurstGaugeValue = (decimal)burstValue;

			if (currentBurstGaugeValue < beforeBurstGaugeValue) {
				currentEnemy.burstSlider.ChangeTheSpeed (1f, 1f, 0.75f, 1f);
			} else {
				currentEnemy.burstSlider.ChangeTheSpeed (0.2f, 0.2f, 0.75f, 1f);
			}
			// 0%のとき初期の位置に戻して待機させる
			if ((1.0M <= beforeBurstGaugeValue && currentBurstGaugeValue < 1.0M) || currentBurstGaugeValue <= 0M) {
				// Returns to the waiting state when the gauge drops out of full (e.g. 1.0 to 0.5)
				// or reaches 0.
				currentEnemy.anim.SetTrigger (waitState);
			}

			// Once shown, the fill is not hidden again here.
			if (0f < burstValue && !currentEnemy.burstGaugeFillRect.gameObject.activeSelf) {
				currentEnemy.burstGaugeFillRect.gameObject.SetActive (true);
			}

			// Re-arms SwitchImageColor so the slider's next callback at or past the drawn value
			// places the effect once.
			isFirst = true;
			currentEnemy.burstSlider.Value = burstValue;
		}

		/// <summary>
		/// Fills icon slots in order and hides the rest. statusEffectLast appears whenever every
		/// slot is used, exact fill included: with 3 slots, 3 or 5 sprites show it and 2 do not.
		/// Sprites past the last slot are dropped.
		/// </summary>
		public void SetStatusEffects(IEnumerable<Sprite> buffTextures)
		{
			int i = 0;

			foreach (var texture in buffTextures)
			{
				if (i >= statusEffects.Length)
				{
					break;
				}

				var effect = statusEffects[i++];
				effect.gameObject.SetActive(true);
				effect.sprite = texture;
			}

			statusEffectLast.gameObject.SetActive(i >= statusEffects.Length);

			for (; i < statusEffects.Length; i++)
			{
				statusEffects[i].gameObject.SetActive(false);
			}
		}

		public void PushStatusEffectText(Sprite buffText)
		{
			statusEffectTextScroller.Push(buffText);
		}

		public void ChangeStatusEffectTextXPosition(float newXPosition) 
		{
			statusEffectTextScroller.gameObject.transform.SetLocalX(newXPosition);
		}

		/// <summary>
		/// Draws maxCount - 1 dividers at steps of (width - 2) / maxCount; width 202 with maxCount
		/// 4 gives a step of 50 and lines at x 50, 100 and 150. A maxCount of 1 or less draws none.
		/// </summary>
		void SetBurstGaugeLine (float width, float height, RectTransform parent)
		{
			int lineCount = maxCount - 1;
			float gaugeSplit = (width - 2f) / maxCount;
			// ライン生成
			for (var i = 1; i <= lineCount; i++) {
				Vector2 pos = new Vector2 (gaugeSplit * i, 0f);
				// Each line is a new instance under parent, moved to last sibling so it renders
				// above earlier children.
				var gaugeLine = Instantiate(burstGaugeLine, parent);
				gaugeLine.rectTransform.SetHeight (height);
				gaugeLine.rectTransform.anchoredPosition = pos;
				gaugeLine.rectTransform.SetAsLastSibling ();
			}
		}

		/// <summary>
		/// Caps values in [GaugeAdjustment, 1) to GaugeAdjustment and passes every other value
		/// through unchanged.
		/// </summary>
		float CorrectGageValue(float value)
		{
			if (currentEnemy.GaugeAdjustment <= value && value < 1f) {
				return currentEnemy.GaugeAdjustment;
			}
			return value;
		}

		/// <summary>
		/// Registered as the burst slider's GaugeEffectAction and receives the value the slider
		/// passes in. While the raw value is rising, orange snaps to the whole segments value
		/// covers: with maxCount 4, value 0.6 gives 2.4, floored to 2, so anchorMax.x is 0.5.
		/// </summary>
		void SwitchImageColor (float value)
		{
			var settingValue = (decimal)value;
			var oneUnitAmount = (decimal)1 / maxCount;
			// オレンジ
			if (beforeBurstGaugeValue < currentBurstGaugeValue) {
				var currentGauge = settingValue / oneUnitAmount;
				int currentGaugeSpecified = (int)currentGauge;
				currentEnemy.burstGaugeOrangeRect.anchorMax = new Vector2 (currentGaugeSpecified * (float)oneUnitAmount, 1f);
			}

			// 黄色
			var currentEnemyGauge = currentBurstGaugeValue / oneUnitAmount;
			// Whole segments of the raw target, not of value: raw 0.98 with maxCount 4 gives 3.92,
			// so 3.
			int currentEnemyGaugeSpecified = (int)currentEnemyGauge;
			// until is the value the gauge is drawn at after CorrectGageValue. The block below
			// therefore runs once the drawn fill reaches that value.
			decimal until = drawnBurstGaugeValue;

			// 最初の変化時にだけ正確に表示位置を反映する
			if (isFirst && until <= settingValue) {
				isFirst = false;
				// The full-gauge offsets captured in CurrentEnemy are scaled by the filled
				// fraction; 3 of 4 segments scales their x by 0.75, and orange is set to the same
				// fraction.
				currentEnemy.animRect.offsetMin = new Vector2 (currentEnemy.burstGaugeMaxOffsetMin.x * (currentEnemyGaugeSpecified * (float)oneUnitAmount), currentEnemy.burstGaugeMaxOffsetMin.y);
				currentEnemy.animRect.offsetMax = new Vector2 (currentEnemy.burstGaugeMaxOffsetMax.x * (currentEnemyGaugeSpecified * (float)oneUnitAmount), currentEnemy.burstGaugeMaxOffsetMax.y);
				currentEnemy.burstGaugeOrangeRect.anchorMax = new Vector2 (currentEnemyGaugeSpecified * (float)oneUnitAmount, 1f);
				currentBurstGauge = currentEnemyGaugeSpecified;

				if (beforeBurstGaugeValue <= currentBurstGaugeValue) {
					// Not fired when the gauge fell. A full gauge (raw 1.0 with maxCount 4 gives 4
					// of 4) loops; anything less plays once.
					currentEnemy.anim.SetTrigger (currentBurstGauge < maxCount ? oneShotState : roopState);
				}
				// beforeBurstGaugeValue advances only here, so SetBurst measures direction from
				// the last completed placement.
				beforeBurstGaugeValue = currentBurstGaugeValue;
			}
		}

		/// <summary>
		/// Instantiated materials are not freed with the GameObject, so the copy made in Initialize
		/// is destroyed here.
		/// </summary>
		void OnDestroy() {
			if (effectMaterial != null) {
				Destroy (effectMaterial);
				effectMaterial = null;
			}
		}

		/// <summary>
		/// Bundles one of the three gauge sets, chosen by the remapped enemy type, plus the fill
		/// cap and the effect's full-size offsets.
		/// </summary>
		private struct CurrentEnemy
		{
			public GameObject currentObj;
			public BattleHpGauge hpSlider;
			public BattleHpGauge burstSlider;
			public RectTransform burstGaugePartitionRect;
			public RectTransform burstGaugeFillRect;
			public RectTransform burstGaugeYellowRect;
			public RectTransform burstGaugeOrangeRect;
			public Animator anim;
			public float GaugeAdjustment;
			public RectTransform animRect;
			public Vector2 burstGaugeMaxOffsetMin;
			public Vector2 burstGaugeMaxOffsetMax;

			public CurrentEnemy(GeServerAgent.Model.Entity.Define.BattleMapEnemyType type, BattleEnemyStatusPanel panel,BattleUnit battleUnit, bool isAllBossHpSlider)
			{
				// REAL_BIG_BOSSはまだ存在しない
				if (type == GeServerAgent.Model.Entity.Define.BattleMapEnemyType.REAL_BIG_BOSS) {
					// REAL_BIG_BOSS uses the big boss set for bosses and the normal set otherwise;
					// a boss rush non-boss falls back to normal unless isAllBossHpSlider is set,
					// matching the HP slider choice in Initialize.
					type = battleUnit.Entity.IsBoss ? GeServerAgent.Model.Entity.Define.BattleMapEnemyType.BIG_BOSS : GeServerAgent.Model.Entity.Define.BattleMapEnemyType.NORMAL_MAP;
				} else if (type == GeServerAgent.Model.Entity.Define.BattleMapEnemyType.BOSS_RUSH && !battleUnit.Entity.IsBoss && !isAllBossHpSlider) {
					type = GeServerAgent.Model.Entity.Define.BattleMapEnemyType.NORMAL_MAP;
				}

				switch (type) {
					case GeServerAgent.Model.Entity.Define.BattleMapEnemyType.BOSS_RUSH:
						this.currentObj = panel.bossEnemy;
						this.hpSlider = panel.bossHpSlider;
						this.burstSlider = panel.bossBurstSlider;
						this.burstGaugePartitionRect = panel.bossBurstGaugePartitionParent;
						this.burstGaugeFillRect = panel.bossBurstFillRect;
						this.burstGaugeYellowRect = panel.bossBurstGaugeYellowRect;
						this.burstGaugeOrangeRect = panel.bossBurstGaugeOrangeRect;
						this.anim = panel.bossBurstMaxEffect;
						// Cap used by CorrectGageValue: 0.97 here, 0.985 for big bosses, 0.96
						// otherwise.
						this.GaugeAdjustment = 0.97f;
						this.animRect = panel.bossBurstMaxEffect.GetComponent<RectTransform> ();
						// The effect's offsets at construction are kept as the full-gauge offsets
						// that SwitchImageColor scales.
						this.burstGaugeMaxOffsetMin = animRect.offsetMin;
						this.burstGaugeMaxOffsetMax = animRect.offsetMax;
						break;
					case GeServerAgent.Model.Entity.Define.BattleMapEnemyType.BIG_BOSS:
						this.currentObj = panel.bigBossEnemy;
						this.hpSlider = panel.bigBossHpSlider;
						this.burstSlider = panel.bigBossBurstSlider;
						this.burstGaugePartitionRect = panel.bigBossBurstGaugePartitionParent;
						this.burstGaugeFillRect = panel.bigBossBurstFillRect;
						this.burstGaugeYellowRect = panel.bigBossBurstGaugeYellowRect;
						this.burstGaugeOrangeRect = panel.bigBossBurstGaugeOrangeRect;
						this.anim = panel.bigBossBurstMaxEffect;
						this.GaugeAdjustment = 0.985f;
						this.animRect = panel.bigBossBurstMaxEffect.GetComponent<RectTransform> ();
						this.burstGaugeMaxOffsetMin = animRect.offsetMin;
						this.burstGaugeMaxOffsetMax = animRect.offsetMax;
						break;
					// Every type other than BOSS_RUSH or BIG_BOSS, NORMAL_MAP included, uses the
					// normal set.
					default:
						this.currentObj = panel.normalEnemy;
						this.hpSlider = panel.hpSlider;
						this.burstSlider = panel.burstSlider;
						this.burstGaugePartitionRect = panel.burstGaugePartitionParent;
						this.burstGaugeFillRect = panel.burstFillRect;
						this.burstGaugeYellowRect = panel.burstGaugeYellowRect;
						this.burstGaugeOrangeRect = panel.burstGaugeOrangeRect;
						this.anim = panel.burstMaxEffect;
						this.GaugeAdjustment = 0.96f;
						this.animRect = panel.burstMaxEffect.GetComponent<RectTransform> ();
						this.burstGaugeMaxOffsetMin = animRect.offsetMin;
						this.burstGaugeMaxOffsetMax = animRect.offsetMax;
						break;
				}
			}
		}
	}
}
