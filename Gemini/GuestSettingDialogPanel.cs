/*
 * Shows each guest squad from GuestSquadService as a row of squad panels and lets the player pick
 * one. OnPanelDeploy fills guestSquadList and squadPanelList and wires the cancel and guest-edit
 * buttons. Initialize must come after it, because it reads guestSquadList to set the toggles and
 * labels from the caller's current squad number, and it also wires the OK button. OnSelectSquad
 * moves the label and panel highlight to the clicked squad, and OK hands the stored number back
 * through OnReflectMainPanel.
 */
using GeServerAgent.Model.Service;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Party;
using System;

namespace Gemini
{
	/// <summary>
	/// ゲストパーティ編成するパネル。
	/// </summary>
	class GuestSettingDialogPanel : DialogPanelBase<GuestSettingDialog, GuestSettingDialog.ShowParameterType>
	{
		[SerializeField]
		Gemini.Party.SquadPanel squadPanelPrefab;
		[SerializeField]
		RectTransform squadArea;
		[SerializeField]
		Button okButton;
		[SerializeField]
		Button cancelButton;
		[SerializeField]
		Button guestSquadSceneButton;
		[SerializeField]
		List<Toggle> toggleList = new List<Toggle>();
		[SerializeField]
		List<Text> onSelectTextList = new List<Text>();
		List<Gemini.Party.SquadPanel> squadPanelList = new List<Gemini.Party.SquadPanel>();
		/// <summary>
		/// Selected squad as a 1-based number, while toggles, labels and panels are indexed from 0;
		/// picking index 2 in OnSelectSquad stores 3, and OK passes 3 back.
		/// </summary>
		private int currentSelectNumber;

		private List<GeServerAgent.Model.Entity.ViewModel.Squad.SquadEntity> guestSquadList
			= new List<GeServerAgent.Model.Entity.ViewModel.Squad.SquadEntity>();

		public override bool UseDialogFrame => true;

		protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
		{
			Title = "ゲスト部隊選択";
			guestSquadList.AddRange(GuestSquadService.Instance.GetGuestSquads());
			var index = 0;
			// Panels sit side by side, each offset by the prefab width times its index; with a
			// width of 300, the third squad (index 2) starts 600 from the left.
			var width = (int)squadPanelPrefab.GetComponent<RectTransform>().sizeDelta.x;
			while(index < guestSquadList.Count)
			{
				var squad = guestSquadList[index];

				var squadPanel = await squadPanelPrefab.Deploy<Gemini.Party.SquadPanel>(squadPanelPrefab, this, new LayoutOption { MarginLeft = width * index, MarginTop = 0 }, squadArea.transform);
				squadPanel.Refresh(squad, Mode.MemberUnits);
				squadPanel._battleFormationIcon.RaycastTarget = false;

				// 系統を変更するとき
				squadPanel.OnSquadBattleFormationChange = (_squadPanel, squadEntity) =>
				{
					// 操作している系統を更新する
					_squadPanel.Refresh(squadEntity, Mode.MemberUnits);
				};

				squadPanelList.Add(squadPanel);
				index++;
			}

			cancelButton.OnClick(_ =>
			{
				_parentDialog.Hide();
			}, interval: 0.5f);

			guestSquadSceneButton.OnClick(async _ =>
			{
				//モーダル配下を削除
				SingletonMonoBehaviour<Resource.Cache.DialogPrefabCache>.Instance.GetPageDialogViewLayer().transform.DestroyChildren();

				// The initial tab is set to guest editing before the party edit scene is loaded.
				SceneModel.FindModel<PartyPageModel>().InitializeTabType = PartyTabType.GuestEdit;
				await SceneModel.Loader.Load(SceneModel, SceneFlag.PartyEdit, ViewLayerFlagName.PartyGuestEditMain, true);

			}, interval: 0.5f);
		}

		protected override void OnPanelUndeploy()
		{
		}

		/// <summary>
		/// 初期化。
		/// </summary>
		public void Initialize(GuestSettingDialog.ShowParameterType param)
		{
			//現在入っている部隊数を格納
			currentSelectNumber = param.currentGuestSquadNumber;

			// The loop runs over guestSquadList, so it does nothing if OnPanelDeploy has not
			// filled the list, and toggleList and onSelectTextList need at least as many entries.
			// A current number of 1 turns toggle 0 on and hides every other label; 0 hides them
			// all.
			for (var i = 0; i < guestSquadList.Count; i++)
			{
				if (currentSelectNumber - 1 == i)
				{
					//現在入っている情報でisOnをtrueにする
					toggleList[i].isOn = true;
				}
				else
				{
					onSelectTextList[i].gameObject.SetActive(false);
				}
			}

			// Reports the 1-based number last set by Initialize or OnSelectSquad, then closes the
			// dialog.
			okButton.OnClick(_ =>
			{
				param.OnReflectMainPanel?.Invoke(currentSelectNumber);
				_parentDialog.Hide();

			}, interval: 0.5f);
		}

		/// <summary>
		/// ゲスト選択
		/// </summary>
		public void OnSelectSquad(int slectNumber)
		{
			// 元々装備していたものをオフにする
			onSelectTextList[currentSelectNumber - 1].gameObject.SetActive(false);
			// 装備したいものをオンにする
			onSelectTextList[slectNumber].gameObject.SetActive(true);
			// 質問元に現在の装備しているものをslectNumberに入れて渡す
			currentSelectNumber = slectNumber + 1;

			// 画像の表示・非表示
			SquadSelectImageActive(slectNumber);
		}

		/// <summary>
		/// 選択時の画像の表示・非表示
		/// </summary>
		private void SquadSelectImageActive(int selectNumber)
		{
			// Only the panel at the chosen 0-based index shows its select image, and every other
			// panel turns it off.
			for (int i = 0; i < squadPanelList.Count; i++)
			{
				if (i == selectNumber)
				{
					// 装備したいものをオンにする
					// 選択状態のSquadの板をだす。
					squadPanelList[i].IsActiveSelectImage(true);
				}
				else
				{
					// 装備していたものをオフにし。
					//非表示
					squadPanelList[i].IsActiveSelectImage(false);
				}
			}
		}

	}
}
