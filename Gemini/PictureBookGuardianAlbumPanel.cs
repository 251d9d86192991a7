/*
 * Shows one guardian's details in the picture book. OnDeploy builds the frame window, a two-tab
 * menu that switches between the profile and ability sections, and an ability icon list placed
 * under the scroll view. Show fills in the name, the stats or the description, the element and
 * rarity icons, the burst skill text and one icon per ability, then selects the profile tab and
 * loads the stand image. Reset undoes what Show added: the selection, the active tab, the scroll
 * content and the icon lists. OnDeploy must finish before Show or Reset, because both use the tab
 * menu and icon list it creates.
 */
using GeServerAgent.Model.Entity.ViewModel.Ability;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Gemini
{
	public class PictureBookGuardianAlbumPanel : DeployableComponentBase, IDetailComponent
	{
		private List<AbilityIcon> abilityInstanceList = new List<AbilityIcon>();
		private HorizontalTabMenu _tabMenu;

		[SerializeField]
		private Text unitName = null;
		[SerializeField]
		private Image elementalIcon = null;
		[SerializeField]
		private Image rarityIcon = null;

		[Header("プロフィール")]
		[SerializeField]
		private GameObject profileObj = null;
		[SerializeField]
		private Text profileText = null;
		[SerializeField]
		private Text burstSkillNameText = null;
		[SerializeField]
		private Text BurstSkillDescriptionText = null;

		#region HPなどの描画に関する
		[SerializeField]
		private GameObject statusBase = null;
		[SerializeField]
		private GameObject profileBase = null;
		[SerializeField]
		private GameObject burstBase = null;
		[SerializeField]
		private Text hitPointText = null;
		[SerializeField]
		private Text attackText = null;
		[SerializeField]
		private Text defendText = null;
		[SerializeField]
		private Text activityText = null;
		#endregion

		[Header("アビリティ")]
		[SerializeField]
		private GameObject abilityObj = null;
		[SerializeField]
		private ScrollRect scrollRect = null;
		[SerializeField]
		private RectTransform descriptionContent = null;

		[SerializeField]
		private UnitDetailAbilityInfoDialogPanel unitDetailAbilityInfoDialogPanelPrefab = null;

		private AbilityIconList _iconList = null;
		private StandImageDetailComponent _standImageDetailComponent;
		private GuardianEntity selectedGuardian;

		public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
		{
			// On a wider-than-default screen the whole panel is scaled by the shared wide-screen
			// factor.
			if (ScreenUtil.ScreenIsWiderAspectThanDefault())
			{
				this.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
			}

			// This relies on the prefab hierarchy. The first child is the canvas, and its first
			// child is the container that receives the frame, the tab menu and the list.
			Transform canvas = transform.GetChild(0);
			Transform syncFrameWindow = canvas.GetChild(0);

			var framePrefab = await SingletonMonoBehaviour<Resource.Cache.FrameWindowPrefabCache>.Instance.DeployFrameWindow(this, new LayoutOption() { Fill = true, Background = true });

			framePrefab.transform.SetParent(syncFrameWindow, false);
			// Setting it as the first sibling makes the frame draw behind the container's other
			// children.
			framePrefab.transform.SetAsFirstSibling();

			var tabMenu = await SingletonMonoBehaviour<Resource.Cache.CommonComponentPrefabCache>.Instance.DeployHorizontalTabMenu(this, new LayoutOption() { MarginTop = 105, MarginLeft = 36 }, syncFrameWindow);
			_tabMenu = tabMenu;
			_tabMenu.Initialize(new List<string> { "プロフィール", "アビリティ" });
			_tabMenu.OnActiveTabIndex.Subscribe(index =>
			{
				// A negative index means no tab is active, as Reset sets it. Both sections then
				// keep their current visibility.
				if (index < 0)
				{
					return;
				}
				// The tab index follows the order of the labels passed to Initialize: 0 is
				// profile, 1 is ability.
				var tab = (Tab)index;
				profileObj.SetActive(tab == Tab.Profile);
				abilityObj.SetActive(tab == Tab.Ability);
			});

			{
				var listLayoutOption = new ListLayoutOption()
				{
					Width = 760,
					MarginTop = 165,
					MarginBottom = 35,
					MarginLeft = 40,
					SpacingScrollbarForSide = 12
				};
				_iconList = await SingletonMonoBehaviour<Gemini.Resource.Cache.ListPrefabCache>.Instance.DeployAbilityIconList(this, listLayoutOption, syncFrameWindow);
				// The list is deployed into the frame container and then moved under the scroll
				// rect.
				_iconList.transform.SetParent(scrollRect.transform);
			}
		}

		public async Task Show(GuardianEntity guardian, bool isVisibleStatus, StandImageDetailComponent standImageDetailComponent)
		{
			_standImageDetailComponent = standImageDetailComponent;
			// A null guardian only records the stand image component and leaves the rest of the
			// panel unchanged.
			if (guardian == null)
			{
				return;
			}
			selectedGuardian = guardian;
			unitName.text = guardian.GuardianName;

			// In status mode the four stat texts are filled; otherwise only the description is
			// set. Exactly one of the two bases is shown below.
			if (isVisibleStatus)
			{
				hitPointText.text = guardian.HitPoint.ToString();
				attackText.text = guardian.Attack.ToString();
				defendText.text = guardian.Defense.ToString();
				activityText.text = guardian.Activity.ToString();
			}
			else
			{
				profileText.text = guardian.Description;
			}

			statusBase.SetActive(isVisibleStatus);
			profileBase.SetActive(!isVisibleStatus);

			var resource = Resource.Cache.UnitIconResourceCache.Instance.UnitRarityIconSet;
			elementalIcon.sprite = resource.GetElemental(guardian.BattleAttribute);
			rarityIcon.sprite = guardian.Rarity.GetIcon();
			// The null-conditional gives a guardian without a burst medal null text for both the
			// name and the description.
			burstSkillNameText.text = guardian.BurstMedal?.Name;
			BurstSkillDescriptionText.text = guardian.BurstMedal?.Description;

			{
				// The content height follows the description's preferred height plus 5 units, so
				// the scroll range fits the text. For example, a preferred height of 200 gives a
				// content height of 205.
				descriptionContent.sizeDelta = new Vector2(descriptionContent.sizeDelta.x, BurstSkillDescriptionText.preferredHeight + 5);
				var rectTransform = BurstSkillDescriptionText.GetComponent<RectTransform>();
				rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, BurstSkillDescriptionText.preferredHeight);
			}
			{
				var foldablPrefab = Resource.Cache.CommonComponentPrefabCache.Instance.FoldableList;
				// Every Show instantiates a new foldable list into the scroll content. Reset
				// destroys it along with the other content children.
				Instantiate(foldablPrefab, scrollRect.content);
			}

			foreach (var ability in guardian.Abilities)
			{
				SetAbilityList(ability);
			}


			_tabMenu.ActiveTabIndex = (int)Tab.Profile;

			{
				// An owned guardian's stand image is loaded by the player's guardian id with the
				// PlayerGuardian data type.
				var detailId = guardian.PlayerGuardianId;
				var detailDataType = DetailDataType.PlayerGuardian;
				if (detailId == 0) // 所持していないデータの場合はguardidを使用して表示する
				{
					detailId = guardian.GuardianId;
					detailDataType = DetailDataType.Guardian;
				}
				await _standImageDetailComponent.LoadAsync(
					new DetailDialogArgs
					{
						dataType = detailDataType,
						dataId = detailId
					}
				);
				_standImageDetailComponent.gameObject.SetActive(true);
			}
		}

		private void SetAbilityList(AbilityEntity ability)
		{
			// Each added icon is also kept in abilityInstanceList so that its detail click handler
			// can be attached on the next line.
			abilityInstanceList.Add(_iconList.AddIcon(ability));
			abilityInstanceList.Last().detailClick = async () =>
			{
				// Each detail click deploys a new dialog under this panel's transform and fills it
				// with that ability's text. The dialog is undeployed when closed.
				var window = await unitDetailAbilityInfoDialogPanelPrefab.Deploy(unitDetailAbilityInfoDialogPanelPrefab, this, new LayoutOption() { }, transform);
				var panel = window;
				panel.AddAbilityDescriptionText(ability);
				panel.Bind();

				panel.OnClickClose = () =>
				{
					panel.Undeploy(true);
				};
			};
		}

		public void Reset()
		{
			selectedGuardian = null;

			// Setting -1 clears the active tab, and the tab handler ignores negative indexes.
			_tabMenu.ActiveTabIndex = -1;
			// Destroys every transform under the scroll content except the content itself,
			// including the foldable list added by Show.
			foreach (var child in scrollRect.content.gameObject.GetComponentsInChildrenWithoutSelf<Transform>())
			{
				Destroy(child.gameObject);
			}

			abilityInstanceList.Clear();
			_iconList.Clear();
		}

		public override void OnUndeploy()
		{
			_iconList = null;
		}

		private enum Tab
		{
			Profile = 0,
			Ability = 1,
		}


		#region IDetailComponent Members

		/// <summary>
		/// All loading happens in Show, so this interface call completes immediately.
		/// </summary>
		public Task LoadAsync(DetailDialogArgs args)
		{
			return Task.CompletedTask;
		}

		public void SetVisible(bool visible)
		{
			gameObject.SetActive(visible);
		}

		public void SetEditable(bool editable)
		{
			// nop
		}

		/// <summary>
		/// Hides the stand image whenever this panel is disabled, for example through
		/// SetVisible(false).
		/// </summary>
		private void OnDisable()
		{
			// 背景画像処理
			if (null != _standImageDetailComponent)
			{
				_standImageDetailComponent.gameObject.SetActive(false);
			}
		}
		#endregion
	}
}
