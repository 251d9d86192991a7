/*
 * A dialog panel that shows units in a UnitList, either to pick support units or to show the
 * current ones. OnPanelDeploy builds the list once, sizes it to the panel width, and links the
 * close button to the parent UnitIconListDialog. CreateEditIcons lists every unit, marks current
 * support units as removable, and blocks the rest when support is full or the unit already belongs
 * to a squad of the active party. CreateViewIcons lists support units for display only. The add,
 * select and query helpers forward to the list and return null after OnPanelUndeploy clears it.
 */
namespace Gemini
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using GeServerAgent;
	using GeServerAgent.Model.Entity.ViewModel.Squad;
	using GeServerAgent.Model.Entity.ViewModel.Unit;
	using GeServerAgent.Model.Service;
	using GeServerAgent.Security;
	using UnityEngine;
	using UnityEngine.UI;

	public class UnitIconListDialogPanel : SelectedIconListDialogPanel<UnitIconListDialog, UnitIconListDialog.ShowParameterType, UnitList, UnitIcon>
	{
		/// <summary>
		/// close button
		/// </summary>
		[SerializeField]
		private Button closeButton;

		/// <summary>
		/// UnitList
		/// </summary>
		private UnitList _unitList;

		/// <summary>
		/// Called when the panel is deployed.
		/// </summary>
		/// <param name="deployer">Component that deploys this component.</param>
		/// <param name="layoutOption">The layout option applied to this component.</param>
		/// <returns>Task.</returns>
		protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
		{
			// The guard keeps a second deploy from building another list or adding another close
			// listener. It lasts until undeploy resets the field.
			if (null != _unitList)
			{
				return;
			}

			this._unitList = await SingletonMonoBehaviour<Resource.Cache.ListPrefabCache>.Instance.DeployUnitList(this, new ListLayoutOption() { Width = (int)rectTransform.rect.width }, rectTransform);

			// The owning dialog is looked up as a component on the parent transform.
			UnitIconListDialog dialog = gameObject.transform.parent.GetComponent<UnitIconListDialog>();

			closeButton.OnClick(_ => 
			{
				// ダイアログを隠す
				dialog.Hide();
			});
		}

		/// <summary>
		/// 編集時用アイコンを作成
		/// </summary>
		/// <returns></returns>
		public async Task CreateEditIcons()
		{
			this.SetTitle("サポートユニット選択");
			_unitList.SetEmptyText(_unitList.DefaultEmptyText);

			// Ids are cast to long so they compare with squad member ids and the list's selection
			// keys.
			var supportPlayerUnitIds = ServerProvider.Model.Unit.GetActiveSupportUnits().Select(x => (long)x.PlayerUnitId);
			var partyNumber = ServerProvider.Model.Party.ActivePartyNumber;
			// Ids of every unit in every squad of the active party, flattened into one list.
			var squadPlayerUnitIds = PartyService.Instance.GetSquads(partyNumber)
			.SelectMany(x => x.SquadPlayerUnitIds.Values)
			.ToList();

			await ServerProvider.Model.Unit.GetAllUnits().BufferEach((unit, index) =>
			{
				// Returns false without adding an icon once undeploy has cleared the list.
				if (null == _unitList)
				{
					return false;
				}

				var icon = _unitList.AddIcon(unit);
				icon.UseFrameOnSelect = true;

				// A current support unit gets the remove state and still gets the click handler
				// below.
				if (supportPlayerUnitIds.Contains((long)unit.PlayerUnitId))
				{
					icon.SetRemove();
				}
				else
				{
					// With eight or more active support units, every other unit is disabled and
					// gets no click handler. With seven, squad membership decides.
					if (8 <= supportPlayerUnitIds.Count())
					{
						// サポート枠が埋まっている場合はサポート不可
						icon.SetInteractable(false);
						return true;
					}
					if(squadPlayerUnitIds.Contains((long)unit.PlayerUnitId))
					{
						// 既に所属していたらサポート不可
						icon.SetInteractable(false);
						return true;
					}
				}

				// Only icons that can still be selected get this handler, which passes the clicked
				// icon to OnRefresh.
				icon.OnClick = (_unit, _icon)
					=>
				{
					this.OnRefresh(_icon);
				};
				return true;
			});
		}

		/// <summary>
		/// 表示用アイコンを作成
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		public async Task CreateViewIcons(string text = "")
		{
			await this.CreateViewIcons(ServerProvider.Model.Unit.GetActiveSupportUnits(), text);
		}

		/// <summary>
		/// 表示用アイコンを作成
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		public async Task CreateViewIcons(int partyNumber, string text = "")
		{
			await this.CreateViewIcons(ServerProvider.Model.Unit.GetSupportUnits(partyNumber), text);
		}

		/// <summary>
		/// 表示用アイコンを作成
		/// </summary>
		/// <param name="supportUnits"></param>
		/// <param name="text"></param>
		/// <returns></returns>
		public async Task CreateViewIcons(List<UnitEntity> supportUnits, string text)
		{
			this.SetTitle("サポートユニット");
			// The given text is shown as the empty-list message, for example when no support units
			// are set.
			_unitList.SetEmptyText(text);

			await supportUnits.BufferEach((unit, index) =>
			{
				if (null == _unitList)
				{
					return false;
				}

				var icon = _unitList.AddIcon(unit);
				// Display icons keep the ability icon unfaded and show whether the unit is on an
				// expedition.
				icon.SetUnitAbilityFadeMode(UnitAbilityIconFadeMode.DoNotFade);
				icon.ShowExpedition(unit.existExpeditionForUnit);
				return true;
			});
		}

		public RemoveIcon AddRemoveIcon()
		{
			return _unitList?.AddRemoveIcon();
		}

		public UnitIcon AddIcon(UnitEntity unit)
		{
			return _unitList?.AddIcon(unit);
		}

		/// <summary>
		/// 選択状態にする
		/// </summary>
		/// <param name="unit"></param>
		public UnitIcon Select(UnitEntity unit)
		{
			// Selection is keyed by the unit's id converted to long, matching GetSelectedKeys.
			return _unitList?.Select((long)unit.PlayerUnitId);
		}

		/// <summary>
		/// 選択状態を解除する
		/// </summary>
		/// <param name="unit"></param>
		public void Unselect(UnitEntity unit)
		{
			_unitList?.Unselect((long)unit.PlayerUnitId);
		}

		/// <summary>
		/// 選択ユニットのキーのデータ取得
		/// </summary>
		/// <returns></returns>
		public List<long> GetSelectedKeys()
		{
			return _unitList?.GetSelectedKeys();
		}

		/// <summary>
		/// Called when the panel is undeployed.
		/// </summary>
		protected override void OnPanelUndeploy()
		{
			// Clearing the field lets a later deploy rebuild the list. Until then, helpers return
			// null and pending BufferEach callbacks stop adding icons.
			_unitList = null;
		}
	}
}
