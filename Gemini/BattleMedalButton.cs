/*
 * Shows one battle unit's medal button: the current skill medal, the next medal in a smaller slot
 * and, when the unit can burst, a burst medal that can replace the skill face. SetMedal captures
 * the three medal entities from the unit and forces the skill face. ShowSkillMedal and
 * ShowBurstMedal switch IsBurstMedal, and that flag decides which entity Medal returns, which seal
 * check RefreshInteractable uses, and whether the good-medal effect shows. Burst reveals and click
 * effects run as disposable Rx sequences, and a new run cancels the one before it.
 */
using System;
using System.Linq;
using Gemini.Config;
using Gemini.Resource.Cache;
using Gemini.UI.Anim;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Battle;
using GeServerAgent.Model.Entity.ViewModel.BattleMedal;
using UniRx;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Gemini
{

	public class BattleMedalButton : MonoBehaviour
	{
		[SerializeField] private Button button;
		[SerializeField] private SkillMedalImage skillMedalImage;
		[SerializeField] private SkillMedalImage nextSkillMedalImage;
		[SerializeField] private GameObject ShowBurstMedalAction;
		[SerializeField] private Image ClickEffect0;
		[SerializeField] private Image ClickEffect1;
		[SerializeField] private GameObject GoodMedalEffect;
		[SerializeField] private GameObject DisableMask;	    //行動不能
		[SerializeField] private Text DisableMaskText;	    //行動不能・封印テキスト
		[NonSerialized] private IDisposable clickEffectDisposable;
		[SerializeField] private Image PercentImage;

		private MedalEntity medalEntity;
		private MedalEntity nextMedalEntity;
		private MedalEntity burstMedalEntity;
		[SerializeField] private RectTransform MedalRoot;
		[SerializeField] private RectTransform NextMedalRoot;
		[SerializeField] private Text medalTypeLabel;
		private IDisposable burstMedalAnimationDisposable;
		
		public Button Button => this.button;
		public RectTransform ImageCenter => skillMedalImage.GetComponent<RectTransform>();
		public bool IsBurstMedal { get; private set; }
		/// <summary>
		/// burstMedalEntity is non-null only when the unit reported IsBurstable at the last
		/// SetMedal.
		/// </summary>
		public bool IsBurstable => burstMedalEntity != null;
		public MedalEntity Medal => IsBurstMedal ? burstMedalEntity : medalEntity;
		public BattleUnit Unit { get; private set; }
		public bool IsCurrentMedalGood => Unit.GoodMedalType == medalEntity.BattleMedalType;
		public bool IsNextMedalGood => Unit.GoodMedalType == nextMedalEntity.BattleMedalType;
		public bool IsShowMedalType
		{
			set
			{
				medalTypeLabel.gameObject.SetActive(value);
			}
		}

		public void SetScaleFactor(float scaleFactor)
		{
			// The image is hidden first, so it stays hidden when the atlas or the sprite is
			// missing.
			PercentImage.gameObject.SetActive(false);

			var atlas = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.SkillMedalAtlas;
			if (atlas == null)
			{
				return;
			}

			var sprite = atlas.GetSprite(BattleMedalImageAtlasConfig.GetSkillMedalScaleFactorName(scaleFactor));
			if (sprite != null)
			{
				this.PercentImage.sprite = sprite;
				this.PercentImage.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// 勲章ボタン生成時
		/// </summary>
		public void SetMedal(BattleUnit unit)
		{
			Unit = unit;
			medalEntity = this.Unit.ActiveSkillMedal;
			nextMedalEntity = this.Unit.NextSkillMedal;
			burstMedalEntity = Unit.IsBurstable ? Unit.BurstMedal : null;

			// refresh is needed because ShowSkillMedal otherwise returns early when the skill face
			// is already showing.
			ShowSkillMedal(refresh: true);
			
			// This runs after ShowSkillMedal, so the effect reads the disable mask that
			// RefreshInteractable has just set.
			PlayGoodMedalEffect();
		}

		/// <summary>
		/// 勲章タイプ表記と色の設定
		/// </summary>
		private void SetMedalTypeLabel(BattleMedalType battleMedalType, bool useBattleMedalType = true)
		{
			var typeString = "";
			var typeColor = Color.white;
			var typeOutlineColor = Color.white;

			// If useBattleMedalType is false, or the type is unmatched, the label gets empty text
			// and a white color and outline.
			if (useBattleMedalType)
			{
				switch (battleMedalType)
				{
					case BattleMedalType.Attack:
						typeString = "Power";
						typeColor = new Color(1f, 0, 0, 1f);
						typeOutlineColor = new Color(1f, 0.5f, 0, 1f);
						break;

					case BattleMedalType.Heal:
						typeString = "Technic";
						typeColor = new Color(0, 0.5f, 0, 1);
						typeOutlineColor = new Color(0.5f, 1, 0, 1);
						break;

					case BattleMedalType.Support:
						typeString = "Bless";
						typeColor = new Color(0, 0, 1, 1);
						typeOutlineColor = new Color(0, 0.9f, 1, 1);
						break;

					default:
						break;
				}
			}

			this.medalTypeLabel.text = typeString;
			this.medalTypeLabel.color = typeColor;	// 文字色
			
			// 文字の枠色
			var componentOutline = this.medalTypeLabel.GetComponents<Outline>().FirstOrDefault();
			if (componentOutline == null)
			{
				return;
			}
			componentOutline.effectColor = typeOutlineColor;
		}

		/// <summary>
		/// 技メダル表示
		/// </summary>
		public void ShowSkillMedal(bool refresh = false)
		{
			if (!refresh && !IsBurstMedal)
			{
				return;
			}

			IsBurstMedal = false;
			RefreshInteractable();

			this.skillMedalImage.LoadMedal(medalEntity, false, IsCurrentMedalGood);
			this.nextSkillMedalImage.LoadMedal(nextMedalEntity, false, IsNextMedalGood);

			// Disposing here cancels a pending burst reveal, so a delayed step cannot swap the
			// burst image back in after the skill face is restored.
			burstMedalAnimationDisposable?.Dispose();
			ShowBurstMedalAction.SetActive(false);

			SetMedalTypeLabel(medalEntity.BattleMedalType);
		}

		/// <summary>
		/// 奥義メダル表示
		/// </summary>
		public void ShowBurstMedal(float delay)
		{
			if (!IsBurstable ||IsBurstMedal)
			{
				return;
			}

			IsBurstMedal = true;
			RefreshInteractable();

			burstMedalAnimationDisposable?.Dispose();
			// Sequence: after delay, show the burst action; 0.3 s later, swap to the burst image
			// and label and move the current skill medal into the next slot; 1 s later, hide the
			// action.
			burstMedalAnimationDisposable = Observable
				.ReturnUnit()
				.Delay(TimeSpan.FromSeconds(delay))
				.Do(_ => ShowBurstMedalAction.SetActive(true))
				.Delay(TimeSpan.FromSeconds(0.3f))
				.Do(_ =>
				{
					this.skillMedalImage.LoadMedal(burstMedalEntity, true);
					SetMedalTypeLabel(burstMedalEntity.BattleMedalType);

					this.nextSkillMedalImage.LoadMedal(medalEntity, false, IsNextMedalGood);
				})
				.Delay(TimeSpan.FromSeconds(1f))
				.Subscribe(_ => ShowBurstMedalAction.SetActive(false));
		}

		/// <summary>
		/// effectの制御
		/// </summary>
		public void PlayGoodMedalEffect() => this.GoodMedalEffect.SetActive(IsCurrentMedalGood && !IsBurstMedal && !DisableMask.activeSelf);

		/// <summary>
		/// ゲージ制御や封印状況による、メダルのInteractable有効無効表示.
		/// </summary>
		private void RefreshInteractable()
		{
			// A sealed group is checked by face: burst seal while the burst medal shows, skill
			// seal otherwise.
			var isGroupSeal = IsBurstMedal ? Unit.Entity.IsBurstSeal() : Unit.Entity.IsSkillSeal();
			var interactable = Unit.IsSelectableMedal && !isGroupSeal;
			button.interactable = interactable;
			DisableMask.SetActive(!interactable);

			// The mask text is set only when the button is disabled, choosing the seal text over
			// the incapacitated text.
			if(interactable) return;
			DisableMaskText.text = isGroupSeal ? "封印" : "行動不能";
		}

		/// <summary>
		/// メダルクリック時のアニメ
		/// </summary>
		public void PlayClickAnimation()
		{
			// Disposing the previous run and resetting alpha and scale lets rapid clicks restart
			// the effect from its starting state.
			clickEffectDisposable?.Dispose();

			this.ClickEffect0.SetAlpha(0);
			this.ClickEffect1.SetAlpha(0);
			this.ClickEffect1.transform.localScale = Vector3.one;

			clickEffectDisposable =  Observable.WhenAll(
				this.ClickEffect0.Anim().FadeInOut(0.5f, 0.3f, 0.08f),
				this.ClickEffect1.Anim().FadeInOut(0.9f, 0.3f, 0.08f),
				this.ClickEffect1.Anim().ScaleTo(2.75f,0.2f))
				.Subscribe();
		}
		
		/// <summary>
		/// チュートリアルで選択不可にするための機能
		/// </summary>
		public void ShowDisableMaskForTutorial(bool show)
		{
			// Outside an active tutorial this has no effect. Inside one, showing the mask also
			// hides the good-medal effect and blanks the type label.
			if (TutorialInfo.Instance.IsTutorialActive())
			{
				button.interactable = !show;
				this.DisableMask.SetActive(show);
				this.DisableMaskText.text = "";

				if (show == true)
				{
					this.GoodMedalEffect.SetActive(false);
					SetMedalTypeLabel(BattleMedalType.None, false);
				}
			}
		}
		
	}
}
