/*
 * Guardian icon widget. GetInstance clones the cached prefab, stores the usage situation and calls
 * Refresh, which loads the face sprite, the rarity back and frame, and the texts for that
 * situation. The situation decides whether the plus value, equipped mark, squad badge and
 * attribute icon appear, and which squads count. The squad badge reads the active party or the
 * guest squads from ServerProvider.Model. A tap raises OnClick, a long press opens a detail
 * dialog, and selection and sort state tint or label the icon through the IconBase helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeServerAgent;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Security;
using GeServerAgent.Utility;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini {
	/// <summary>
	/// 守護者アイコン
	/// </summary>
	public class GuardianIcon : IconBase {
		[SerializeField]
		private Image frameImage;
		[SerializeField]
		private Image backImage;
		[SerializeField]
		private Image iconImage;
		[SerializeField]
		private GameObject  equippedImage;
		[SerializeField]
		private Image battleAttributeImage;
		[SerializeField]
		private Text plusValueText;
		[SerializeField]
		private Text sortValueText;

		[SerializeField]
		private GameObject _squadInfo;
		[SerializeField]
		private Text _squadNumberText;

		public Image test;
		
		/// <summary>
		/// プラス値の表示UIです。
		/// 必ずプラス値が表示されます。
		/// </summary>
		public Text PlusValueText {
			get { return plusValueText; }
		}
		
		/// <summary>
		/// アイコンのImageコンポーネント.
		/// </summary>
		public Image IconImage {
			get { return iconImage; }
		}

		/// <summary>
		/// Stays EquipSelect until Initialize overwrites it. SetText and the squad and equip checks
		/// all branch on it, so it must be set before Refresh.
		/// </summary>
		private UsingSituation usingSituation = UsingSituation.EquipSelect;

		/// <summary>
		/// Checked by Bind so the click handlers are not registered again.
		/// </summary>
		private bool _binded;

		/// <summary> 
		/// 守護者プロパティ
		/// このアイコンに関連付いている守護者を参照することができます.
		/// </summary>
		public GuardianEntity Guardian { get; private set; }
		
		/// <summary> 
		/// ロングクリック可能かどうか(デフォルトは true)
		/// </summary>
		public bool LongClickAble { get; set; } = true;
		
		/// <summary> 
		/// クリックイベントハンドラ
		/// </summary>
		public Action<GuardianIcon> OnClick { get; set; }

		/// <summary> 
		/// 守護者付きのアイコンインスタンスを取得します
		/// </summary>
		/// <param name="guardian">関連付ける守護者</param>
		/// <param name="usingSituation">表示する場所</param>
		/// <returns>ウィジェットのインスタンス</returns>
		public static GuardianIcon GetInstance(GuardianEntity guardian, UsingSituation usingSituation) {
			// Same as the three-argument overload with a null parent, so the clone has no parent
			// transform.
			return GetInstance(guardian, null, usingSituation);
		}
		
		/// <summary> 
		/// 守護者付きのアイコンインスタンスを取得します
		/// </summary>
		/// <param name="guardian">関連付ける守護者</param>
		/// <param name="parent">親階層</param>
		/// <param name="usingSituation">表示する場所</param>
		/// <returns>ウィジェットのインスタンス</returns>
		public static GuardianIcon GetInstance(GuardianEntity guardian, Transform parent, UsingSituation usingSituation) {
			var inst = Instantiate(GuardianIconResourceCache.Instance.GuardianIconPrefab, parent);
			
			// Clears the prefab's sprite first, so no stale face remains if the face lookup
			// returns early.
			inst.iconImage.sprite = null;
			inst.Initialize(guardian, usingSituation);
			
			return inst;
		}

		/// <summary>
		/// 使用場面
		/// </summary>
		public enum UsingSituation
		{
			/// <summary>装備変更選択時</summary>
			EquipSelect,
			/// <summary>部隊詳細</summary>
			SquadDetail,
			/// <summary>所持守護者一覧表示</summary>
			PartyList,
			/// <summary>強化一覧時</summary>
			EnhanceList,
			/// <summary>強化対象選択時</summary>
			EnhanceSelect,
			/// <summary>守護者図鑑</summary>
			Illustration,
			/// <summary>クエスト出撃</summary>
			Quest,
			/// <summary>戦闘</summary>
			Battle,
			/// <summary>ショップ</summary>
			Shop,
			/// <summary>装備変更選択時(ゲスト)</summary>
			EquipGuest,
		}

		/// <summary> 
		/// 初期化
		/// </summary>
		/// <param name="guardian">守護者</param>
		/// <param name="usingSituation">使用場面</param>
		private void Initialize(GuardianEntity guardian, UsingSituation usingSituation) {
			// The situation is stored before Refresh because SetText reads it.
			this.usingSituation = usingSituation;
			Refresh(guardian);
			Bind();
		}


		/// <summary>
		///  参照の付け替え
		/// </summary>
		/// <param name="guardian">割り当てたい守護者</param>
		public void Refresh(GuardianEntity guardian) {
			// Can be called again to reuse the icon for another guardian. The guardian is stored
			// first because LoadIconImage and SetText read the property, and a rarity with no
			// sprite mapping leaves the back and frame sprites null.
			this.Guardian = guardian;
			LoadIconImage();
			SetText();
			backImage.sprite = IconRaritySet.GetBack(guardian.Rarity);
			frameImage.sprite = IconRaritySet.GetFrame(guardian.Rarity);
		}

		/// <summary>
		///  必要なテキスト更新
		/// </summary>
		private void SetText() {
			// The sort label is hidden on every refresh, and only SetSortContext turns it back on.
			sortValueText.gameObject.SetActive(false);
			
			switch (usingSituation) {
				case UsingSituation.EnhanceSelect:
				case UsingSituation.EnhanceList: {
					// IsEquipped is reached only from these two enhance cases, so here it checks
					// the squads of all parties.
					equippedImage.SetActive(IsEquipped(this.Guardian));
					plusValueText.gameObject.SetActive(true);
					// The plus text is blank at zero: PlusValue 3 gives "+3", and 0 gives an empty
					// string.
					plusValueText.text = 0 < Guardian.PlusValue.Value ? $"+{Guardian.PlusValue.Value}" : string.Empty;
					break;
				}
				
				case UsingSituation.Illustration: {
					equippedImage.SetActive(false);
					plusValueText.gameObject.SetActive(false);
					break;
				}
				
				case UsingSituation.Quest:
				case UsingSituation.Battle:
				case UsingSituation.PartyList:
				case UsingSituation.Shop:
				case UsingSituation.SquadDetail: {
					equippedImage.SetActive(false);
					plusValueText.gameObject.SetActive(true);
					plusValueText.text = 0 < Guardian.PlusValue.Value ? $"+{Guardian.PlusValue.Value}" : string.Empty;
					break;
				}
				case UsingSituation.EquipGuest:
				case UsingSituation.EquipSelect: {
					equippedImage.SetActive(false);
					plusValueText.gameObject.SetActive(true);
					plusValueText.text = 0 < Guardian.PlusValue.Value ? $"+{Guardian.PlusValue.Value}" : string.Empty;
					// Only the equip situations refresh the squad badge here. Other situations
					// keep whatever badge state they already had.
					SetSquadNumber(Guardian);
					break;
				}
			}

			// At or above the cap the plus text turns red with a white outline, for example 10
			// with MaxPlusValue 10. Anything lower uses white with a brown outline.
			if (Guardian.PlusValue.Value >= Guardian.MaxPlusValue) {
				Config.TextOutlineConfig.SwitchColor(TextColorType.TextRed_LineWhite, plusValueText);
			} else {
				Config.TextOutlineConfig.SwitchColor(TextColorType.TextWhite_LineBrown, plusValueText);
			}
			
			// The attribute icon is looked up in the icon atlas by attribute name and is shown
			// only for PartyList and Illustration.
			if (usingSituation == UsingSituation.PartyList ||
				usingSituation == UsingSituation.Illustration) {
				battleAttributeImage.gameObject.SetActive(true);
				var attributeName = IconSpriteName.Elemental.GetElementalTypeName(Guardian.BattleAttribute);
				battleAttributeImage.sprite = SpriteAtlasCache.Instance.IconAtlas.GetSprite(attributeName);
			}
			else {
				battleAttributeImage.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// -1 means no squad was passed to SetSquadNumberAndRefresh. The guest branch of
		/// SetSquadNumber looks up the guest squad with this number.
		/// </summary>
		private int squadNumber = -1;
		/// <summary>
		/// 指定した部隊で現在表示しているキャラが選ばれているかチェックして部隊番号を表示
		/// </summary>
		/// <param name="squadNumber">部隊番号(指定しない場合部隊情報は表示しない)</param>
		public void SetSquadNumberAndRefresh(int? squadNumber = null) {
			// A null argument resets the number to -1, and the badge is then recomputed for the
			// current guardian.
			this.squadNumber = squadNumber ?? -1;
			SetSquadNumber(Guardian);
		}

		private void SetSquadNumber(GuardianEntity guardianEntity) {
			// In guest equip mode only the guest squad with the stored number is checked. Its
			// guardian id must be present and equal to this guardian's.
			if (usingSituation == UsingSituation.EquipGuest) {
				var squad = ServerProvider.Model.GuestSquad.GetGuestSquads().FirstOrDefault(s => s.SquadNumber == squadNumber);
				if (squad != null && 
				    squad.PlayerGuardianId.HasValue &&
					squad.PlayerGuardianId.Value == guardianEntity.PlayerGuardianId) {
					_squadInfo.gameObject.SetActive(true);
					_squadNumberText.text = $"ゲスト部隊";
				}
				else {
					_squadInfo.gameObject.SetActive(false);
				}
			}

			else {
				// All other situations ignore the stored number and scan the squads of the active
				// party.
				var partieNo = ServerProvider.Model.Party.ActivePartyNumber;
				// The squad info is hidden first and shown only when a squad matches. If several
				// squads match, the last one's number wins.
				_squadInfo.gameObject.SetActive(false);
				foreach (var squad in ServerProvider.Model.Party.GetSquads(partieNo).ToList()) {
					if (squad.PlayerGuardianId == guardianEntity.PlayerGuardianId) {
						_squadInfo.gameObject.SetActive(true);
						_squadNumberText.text = $"第{squad.SquadNumber}部隊";
					}
				}
			}
		}
		
		/// <summary>
		/// 装備されているか確認する
		/// </summary>
		/// <param name="guardianEntity">チェックしたい守護者</param>
		/// <returns>true/装備d/false/未装備</returns>
		private bool IsEquipped(GuardianEntity guardianEntity) {
			List<SquadEntity> squads = null;
			// EquipSelect counts only the active party, EquipGuest never reports equipped, and
			// every other situation counts all squads.
			if (usingSituation == UsingSituation.EquipSelect) {
				squads = ServerProvider.Model.Party.GetSquads(ServerProvider.Model.Party.ActivePartyNumber);
			}else if (usingSituation == UsingSituation.EquipGuest) {
				return false;
			}
			else {
				squads = ServerProvider.Model.Party.GetAllSquads();
			}

			return squads.Any(s => s.PlayerGuardianId == guardianEntity.PlayerGuardianId);
		}

		/// <summary>
		/// 使用している守護者によって、ソートに使われているパラメーターを表示します.
		/// </summary>
		/// <param name="sortType">使用しているソートタイプ</param>
		public void SetSortContext(PlayerDataSortType sortType)
		{
			// With no guardian the equipped mark, plus text and sort text are hidden, and nothing
			// else changes.
			if (Guardian == null) {
				equippedImage.SetActive(false);
				plusValueText.gameObject.SetActive(false);
				sortValueText.gameObject.SetActive(false);
				return;
			}
			
			sortValueText.gameObject.SetActive(true);
			
			// These defaults remain for sort types not handled below, giving the fallback prefix
			// and the enum name.
			var prefix = "Unkown ";
			var value = sortType.ToString();
			
			switch (sortType) {
				case PlayerDataSortType.DateAsc:
				case PlayerDataSortType.DateDesc: {
					// Date sorts hide the label, so the text written below is not seen.
					sortValueText.gameObject.SetActive(false);
					break;
				}

				case PlayerDataSortType.PlusValueAsc:
				case PlayerDataSortType.PlusValueDesc: {
					prefix = ItemParameterText.GetName(ItemParameterType.PlusValue);
					value = Guardian.PlusValue.ToString();
					break;
				}

				case PlayerDataSortType.RarityAsc:
				case PlayerDataSortType.RarityDesc: {
					prefix = ItemParameterText.GetName(ItemParameterType.Rarity);
					value = Guardian.Rarity.ToString().ToUpper();
					break;
				}

				case PlayerDataSortType.TotalPowerAsc:
				case PlayerDataSortType.TotalPowerDesc: {
					prefix = ItemParameterText.GetName(ItemParameterType.TotalPower);
					value = Guardian.TotalPower.ToString();
					break;
				}

				case PlayerDataSortType.HpAsc:
				case PlayerDataSortType.HpDesc: {
					prefix = ItemParameterText.GetName(ItemParameterType.HP);
					value = Guardian.HitPoint.ToString();
					break;
				}

				case PlayerDataSortType.AttackAsc:
				case PlayerDataSortType.AttackDesc: {
					prefix = ItemParameterText.GetName(ItemParameterType.Attack);
					value = Guardian.Attack.ToString();
					break;
				}

				case PlayerDataSortType.DefenceAsc:
				case PlayerDataSortType.DefenceDesc: {
					prefix = ItemParameterText.GetName(ItemParameterType.Deffence);
					value = Guardian.Defense.ToString();
					break;
				}

				case PlayerDataSortType.ActivityAsc:
				case PlayerDataSortType.ActivityDesc: {
					prefix = ItemParameterText.GetName(ItemParameterType.Activity);
					value = Guardian.Activity.ToString();
					break;
				}
			}

			// Prefix and value are joined with one space: an HP sort with HitPoint 1200 gives the
			// HP label, a space, then "1200".
			sortValueText.text = $"{prefix} {value}";
		}

		/// <summary>
		/// クリック時の登録処理
		/// </summary>
		private void Bind() {

			// Returns early once _binded is set, so listeners are not added twice.
			if (_binded) {
				return;
			}
			
			iconButton.OnLongClick(_ => {
				if (!LongClickAble) {
					return;
				}

				// The dialog is opened through the first SceneModel found in the scene.
				var scene = FindObjectOfType<SceneModel>();

				var dataId      = Guardian.PlayerGuardianId;
				var dataType    = DetailDataType.PlayerGuardian;
				var editable    = true;
				var plusValue   = Guardian.PlusValue;
				
				// A PlayerGuardianId of 0 opens the detail by the master GuardianId as
				// DetailDataType.Guardian, with editing off. Otherwise the player's own record is
				// shown and can be edited.
				if (Guardian.PlayerGuardianId == 0) {
					dataId      = Guardian.GuardianId;
					dataType    = DetailDataType.Guardian;
					editable    = false;
				}
				
				scene.View.ShowDialog(new DetailDialogArgs {
					dataId      = dataId,
					dataType    = dataType,
					editable    = editable,
					plusValue   = plusValue
				});
			});
			
			// A normal tap passes this icon to OnClick if a handler is set.
			iconButton.OnClick(button => OnClick?.Invoke(this));
		}
		protected override void OnSelect() {
			// The tint applies only when the select frame is off. With the frame on,
			// IconBase.Select has already shown the highlight.
			if(!UseFrameOnSelect) {
				SetColor(GetSelectedColor(true));
			}
		}

		protected override void OnUnselect() {
			if(!UseFrameOnSelect) {
				SetColor(GetSelectedColor(false));
			}
		}

		/// <summary>
		/// ButtonのinteractableのOn/Offを適用します
		/// </summary>
		/// <param name="interactable">true/活性|fale/非活性</param>
		public void SetInteractable(bool interactable)
		{
			// The tint is recomputed from the current selection, so disabling the icon also
			// darkens it through GetSelectedColor.
			iconButton.interactable = interactable;
			SetColor(GetSelectedColor(IsSelected));
		}
		/// <summary>
		/// 守護者の基礎パラメータを表示
		/// </summary>
		public void SetBaseIconInfo()
		{
			// Locks the icon and tints it red.
			iconButton.interactable = false;
			SetColor(Color.red);
		}
		
		/// <summary>
		/// 守護者画像をセットします.
		/// </summary>
		private void LoadIconImage()
		{
			if (Guardian == null) {
				GeLogger.Warning($"    Guardian is null...");
				return;
			}

			var faceSpriteName	= Config.GuardianImageConfig.GetFaceSpriteName(Guardian.IconResourceId);
			// If the guardian icon atlas is missing, the null-conditional lookup yields null and
			// the face is left blank.
			var faceSprite		= SpriteAtlasCache.Instance.GuardianIconAtlas?.GetSprite(faceSpriteName);
			iconImage.sprite	= faceSprite;
		}

		/// <summary>
		/// Tints the button image, back and frame, while the face image keeps its colour.
		/// </summary>
		public void SetColor(Color col) {
			iconButton.image.color = col;
			backImage.color = col;
			frameImage.color = col;
		}

		private void SetColorDisabled(Color col) {
			iconImage.color = col;
			backImage.color = col;
			frameImage.color = col;
			battleAttributeImage.color = col;
		}

		private void SetText(string str) {
			return;
		}
	}
}
