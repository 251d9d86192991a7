/*
 * Shows one unit's current status-raising plus values next to the values the selected materials
 * would give. OnPanelDeploy subscribes to the party page model's StatusRaisingPanel stream. Each
 * push replaces baseUnit and the selected material ID list, then Load rebuilds the name and icon
 * and UpdateStatusRaisingText redraws the four stat rows. The close button clears the model's
 * isPanel flag and sends a close request through the model. Each stat row shows one value when the
 * selection does not change it, or the old value, an arrow and a yellow new value when it does,
 * plus a crown once the rarity cap is reached.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Service.ApiTask.StatusRaising;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Party {
	public class PartyStatusRaisingDialogUnitPanel : DialogPanelBase<PartyStatusRaisingDialog, PartyStatusRaisingDialog.ShowParameter> {
		//------------------------------
		// フィールド
		//------------------------------
		/// <summary>
		/// 閉じるボタン.
		/// </summary>
		[SerializeField]
		private Button closeButton;

		/// <summary>
		/// 基本ユニットエンティティ.
		/// </summary>
		private UnitEntity baseUnit;

		/// <summary>
		/// ユニットアイコン.
		/// </summary>
		private UnitIcon unitIcon;

		/// <summary>
		/// ユニット名.
		/// </summary>
		[SerializeField]
		private Text unitNameText;

		/// <summary>
		/// ユニットアイコン表示親.
		/// </summary>
		[SerializeField]
		private RectTransform unitIconParent;

		/// <summary>
		/// HP上昇値 数値（右）
		/// </summary>
		[SerializeField]
		private Text hitPointPlusRightText;

		/// <summary>
		/// 攻撃上昇値 数値（右）
		/// </summary>
		[SerializeField]
		private Text attackPlusRightText;

		/// <summary>
		/// 防御上昇値 数値（右）.
		/// </summary>
		[SerializeField]
		private Text defensePlusRightText;

		/// <summary>
		/// 移動力上昇値 数値（右）.
		/// </summary>
		[SerializeField]
		private Text activityPlusRightText;

		/// <summary>
		/// HP上昇値 数値（左）
		/// </summary>
		[SerializeField]
		private Text hitPointPlusLeftText;

		/// <summary>
		/// 攻撃上昇値 数値（左）
		/// </summary>
		[SerializeField]
		private Text attackPlusLeftText;

		/// <summary>
		/// 防御上昇値 数値（左）.
		/// </summary>
		[SerializeField]
		private Text defensePlusLeftText;

		/// <summary>
		/// 移動力上昇値 数値（左）.
		/// </summary>
		[SerializeField]
		private Text activityPlusLeftText;

		/// <summary>
		/// HP上昇値冠.
		/// </summary>
		[SerializeField]
		private GameObject hitPointCrownOn;

		/// <summary>
		/// 攻撃上昇値冠.
		/// </summary>
		[SerializeField]
		private GameObject attackCrownOn;

		/// <summary>
		/// 防御上昇値冠.
		/// </summary>
		[SerializeField]
		private GameObject defenseCrownOn;

		/// <summary>
		/// 移動力上昇値冠.
		/// </summary>
		[SerializeField]
		private GameObject activityCrownOn;

		/// <summary>
		/// HP上昇値冠.
		/// </summary>
		[SerializeField]
		private GameObject hitPointCrownOff;

		/// <summary>
		/// 攻撃上昇値冠.
		/// </summary>
		[SerializeField]
		private GameObject attackCrownOff;

		/// <summary>
		/// 防御上昇値冠.
		/// </summary>
		[SerializeField]
		private GameObject defenseCrownOff;

		/// <summary>
		/// 移動力上昇値冠.
		/// </summary>
		[SerializeField]
		private GameObject activityCrownOff;

		/// <summary>
		/// HP上昇値 矢印.
		/// </summary>
		[SerializeField]
		private GameObject hitPointArrow;

		/// <summary>
		/// 攻撃上昇値 矢印.
		/// </summary>
		[SerializeField]
		private GameObject attackArrow;

		/// <summary>
		/// 防御上昇値 矢印.
		/// </summary>
		[SerializeField]
		private GameObject defenseArrow;

		/// <summary>
		/// 移動力上昇値 矢印.
		/// </summary>
		[SerializeField]
		private GameObject activityArrow;

		/// <summary>
		/// 選択素材 IDリスト.
		/// </summary>
		List<long> selectedMaterialIdList = new List<long>();
		
		//------------------------------
		// コンポーネントメソッド
		//------------------------------
		/// <summary>
		/// ダイアログパネルのフレームを利用するかどうか.
		/// 破棄はダイアログ側で実施する前提.
		/// </summary>
		public override bool UseDialogFrame => true;

		//------------------------------
		// パネルメソッド
		//------------------------------
		/// <summary>
		/// パネル展開時の処理.
		/// </summary>
		/// <param name="deployer">展開者</param>
		/// <param name="layoutOption">配置オプション</param>
		protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption) {
			// On screens wider than the default aspect the panel is scaled and moved to a fixed
			// position; on other screens the prefab layout is kept.
			if (ScreenUtil.ScreenIsWiderAspectThanDefault()) {
				this.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
				ScreenUtil.SetPosition(this.gameObject, new Vector3(910f, -320f, 0f));
			}

			//ボタンイベント
			var sceneModel = this.SceneModel.FindModel<PartyPageModel>();

			// This panel does not hide itself: closing clears the shared isPanel flag first and
			// then emits the close request through the model.
			closeButton.OnClick(_ => {
				//パネル表示フラグをオフに！
				sceneModel.StatusRaisingPanel.isPanel.Value = false;
				//ダイアログ非表示
				sceneModel.StatusRaisingPanel.CloseDialog();
			});

			//強化素材一覧ダイアログからコールバック受信.
			sceneModel.StatusRaisingPanel.OnShowUnitDetailPanel.Subscribe(
				materialInfomation => {
					// Both fields are replaced on every push; ToList makes a separate list, so the
					// panel keeps its own copy of the sender's IDs.
					baseUnit = materialInfomation.BaseEntity;
					selectedMaterialIdList = materialInfomation.SelectedMaterialIdList.ToList();
					
					// Load is only reached from here, so nothing is drawn until the first
					// selection is pushed.
					this.Load(baseUnit);
				}
			).AddTo(this);

			//ダイアログフレーム展開
			this._dialogFrame.ShowWindowFrame();

			return Task.CompletedTask;
		}

		private void Load(UnitEntity baseUnit) {
			this.baseUnit = baseUnit;

			//名前
			this.unitNameText.text = baseUnit.UnitName;

			//アイコンの読み込み.
			if (this.unitIcon != null) {
				// The previous icon is destroyed before a new one is made, so repeated pushes
				// leave only one icon under unitIconParent.
				Destroy(this.unitIcon.gameObject);
			}

			// The icon is created under unitIconParent and then given the party page model, so it
			// shows the unit's parameters.
			this.unitIcon = UnitIcon.GetInstance(
				unit: baseUnit,
				parent: this.unitIconParent
			);

			//ユニットパラメータの反映.
			this.unitIcon.OnChangeUnitParameter(this.SceneModel.FindModel<PartyPageModel>());

			//プラス値の反映.
			this.UpdateStatusRaisingText();
		}

		/// <summary>
		/// パネル破棄時の処理.
		/// </summary>
		protected override void OnPanelUndeploy() {
		}

		/// <summary>
		/// プラス値の反映.		
		/// </summary>
		private void UpdateStatusRaisingText() {
			// The unit's current plus values stay unchanged, for the left-hand text and for
			// comparison with the totals.
			var basePlusHitPoint = baseUnit.statusRaising.HitPointPlus;
			var basePlusAttack = baseUnit.statusRaising.AttackPlus;
			var basePlusDefense = baseUnit.statusRaising.DefensePlus;
			var basePlusActivity = baseUnit.statusRaising.ActivityPlus;

			// Each per-stat cap depends on the unit's rarity; the activity row uses the Move cap.
			var hitPointPlusUpperLimit = UnitConfig.GetLimitStatusRaising(StatusRaisingType.HP, baseUnit.Rarity);
			var attackPlusUpperLimit = UnitConfig.GetLimitStatusRaising(StatusRaisingType.Attack, baseUnit.Rarity);
			var defensePlusUpperLimit = UnitConfig.GetLimitStatusRaising(StatusRaisingType.Defense, baseUnit.Rarity);
			var activityPlusUpperLimit = UnitConfig.GetLimitStatusRaising(StatusRaisingType.Move, baseUnit.Rarity);

			// These working totals start from the current values and collect the gains of the
			// selected materials.
			var plusHitPoint = baseUnit.statusRaising.HitPointPlus;
			var plusAttack = baseUnit.statusRaising.AttackPlus;
			var plusDefense = baseUnit.statusRaising.DefensePlus;
			var plusActivity = baseUnit.statusRaising.ActivityPlus;

			// Each item returned for the selected IDs adds its Value to the stat that matches its
			// StatusType; any other type is ignored.
			var list = StatusRaisingService.Instance.GetItemList(selectedMaterialIdList);
			foreach (var item in list) {
				switch (item.StatusType) {
					case StatusRaisingType.HP:
						plusHitPoint = plusHitPoint + item.Value;
						break;
					case StatusRaisingType.Attack:
						plusAttack = plusAttack + item.Value;
						break;
					case StatusRaisingType.Defense:
						plusDefense = plusDefense + item.Value;
						break;
					case StatusRaisingType.Move:
						plusActivity = plusActivity + item.Value;
						break;
				}
			}

			// Each total is clamped to its cap. Example: base HP plus 3, cap 10 and selected HP
			// items worth 4 and 5 give 12, which is clamped to 10.
			if (plusHitPoint > hitPointPlusUpperLimit) {
				plusHitPoint = hitPointPlusUpperLimit;
			}

			if (plusAttack > attackPlusUpperLimit) {
				plusAttack = attackPlusUpperLimit;
			}

			if (plusDefense > defensePlusUpperLimit) {
				plusDefense = defensePlusUpperLimit;
			}

			if (plusActivity > activityPlusUpperLimit) {
				plusActivity = activityPlusUpperLimit;
			}

			//HP
			if (plusHitPoint != basePlusHitPoint) {
				//矢印
				hitPointPlusLeftText.gameObject.SetActive(true);
				// For a changed value, the left text shows the current value and the right text
				// shows the clamped total in yellow rich text, with the arrow between. In the
				// example the left reads 3 and the right reads 10 in yellow.
				this.hitPointPlusLeftText.text = $"{basePlusHitPoint}";
				this.hitPointPlusRightText.text = $"<color=yellow>{plusHitPoint}</color>";
				hitPointArrow.SetActive(true);
			} else {
				// For an unchanged value, the left text and the arrow are hidden and the right
				// text shows the current value alone.
				hitPointPlusLeftText.gameObject.SetActive(false);
				this.hitPointPlusRightText.text = $"{basePlusHitPoint}";
				hitPointArrow.SetActive(false);
			}

			// The crown is on when either the current value or the clamped total reaches the cap.
			// Because the total is clamped, it can at most equal the cap, so the example's 10
			// turns the crown on. The on and off objects are always set to opposite states.
			var showHitPointCrown = (basePlusHitPoint >= hitPointPlusUpperLimit) || 
									(plusHitPoint >= hitPointPlusUpperLimit);
			
			hitPointCrownOn.SetActive(showHitPointCrown);
			hitPointCrownOff.SetActive(!showHitPointCrown);
			
			//攻撃
			if (plusAttack != basePlusAttack) {
				//矢印
				attackPlusLeftText.gameObject.SetActive(true);
				// The attack, defense and activity rows repeat the HP layout with their own totals
				// and caps.
				this.attackPlusLeftText.text = $"{basePlusAttack}";
				this.attackPlusRightText.text = $"<color=yellow>{plusAttack}</color>";
				attackArrow.SetActive(true);
			} else {
				attackPlusLeftText.gameObject.SetActive(false);
				this.attackPlusRightText.text = $"{basePlusAttack}";
				attackArrow.SetActive(false);
			}

			var showAttackCrown = (basePlusAttack >= attackPlusUpperLimit) ||
								  (plusAttack >= attackPlusUpperLimit);

			attackCrownOn.SetActive(showAttackCrown);
			attackCrownOff.SetActive(!showAttackCrown);
			
			//防御
			if (plusDefense != basePlusDefense) {
				//矢印
				defensePlusLeftText.gameObject.SetActive(true);
				this.defensePlusLeftText.text = $"{basePlusDefense}";
				this.defensePlusRightText.text = $"<color=yellow>{plusDefense}</color>";
				defenseArrow.SetActive(true);
			} else {
				defensePlusLeftText.gameObject.SetActive(false);
				this.defensePlusRightText.text = $"{basePlusDefense}";
				defenseArrow.SetActive(false);
			}

			var showDefenseCrown = (basePlusDefense >= defensePlusUpperLimit) ||
							       (plusDefense >= defensePlusUpperLimit);

			defenseCrownOn.SetActive(showDefenseCrown);
			defenseCrownOff.SetActive(!showDefenseCrown);
			
			//移動力
			if (plusActivity != basePlusActivity) {
				//矢印
				activityPlusLeftText.gameObject.SetActive(true);
				this.activityPlusLeftText.text = $"{basePlusActivity}";
				this.activityPlusRightText.text = $"<color=yellow>{plusActivity}</color>";
				activityArrow.SetActive(true);
			} else {
				activityPlusLeftText.gameObject.SetActive(false);
				this.activityPlusRightText.text = $"{basePlusActivity}";
				activityArrow.SetActive(false);
			}

			var showActivityCrown = (basePlusActivity >= activityPlusUpperLimit) ||
									(plusActivity >= activityPlusUpperLimit);
			
			activityCrownOn.SetActive(showActivityCrown);
			activityCrownOff.SetActive(!showActivityCrown);
		}
	}
}
