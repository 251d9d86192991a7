/*
 * Fills the squad detail panel from either a friend entity or a guest squad entity. It shows the
 * name, level for friends only, and total power. Each squad member gets a unit icon marked if it
 * is the leader, empty placeholders pad the slots to six, and a guardian item icon is added when
 * present. Deploying the panel binds the close button and a dimmer button, and both hide the
 * parent dialog.
 */
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Friend;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Model.Service;
using GeServerAgent.Security;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Gemini
{
    public class FriendSquadDialogPanel : DialogPanelBase<FriendSquadDialog, FriendSquadDialog.DialogArgs>
    {
        [SerializeField] private Text friendNameText;
        [SerializeField] private Text lvText;
        [SerializeField] private Text totalPowerText;

        [SerializeField] private GameObject Icons;

        [SerializeField] private UnitIcon _unitIcon;

        [SerializeField] private Button closeButton;

        private DialogDimmerButton _dimmer;

        public override bool UseDialogFrame => true;

        public DialogDimmerButton Dimmer => _dimmer;

        private void Bind(SceneModel model)
        {
            // 閉じるボタン
            closeButton.OnCancel(_=>
            {
                _parentDialog.Hide();
            });
        }

        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Bind(deployer.SceneModel);
            // The dimmer button is created once per panel, so repeated deploys reuse it.
            if (null == _dimmer)
            {
                _dimmer = await DialogPrefabCache.Instance.DeployDialogDimmerButton(this);
                _dimmer.OnClick = () =>
                {
                    _parentDialog.Hide();
                };
            }
        }

        public void Initialize(FriendSquadDialog.DialogArgs args)
        {
            // A null Friend sends the guest squad down the other path.
            if (args.Friend != null)
            {
            SetFriendSquadInfo(args.Friend);
            }
            else
            {
                SetGuestSquadInfo(args.guest);
            }
        }
        

        private void SetFriendSquadInfo(FriendEntity entity)
        {
            friendNameText.text = entity.Name;
            lvText.text = $"Lv.{entity.Level}";
            totalPowerText.text = $"{entity.TotalPow}";

            // 編成ユニットアイコン表示
            for (var i = 0; i < entity.UnitIds.Count; i++)
            {
                // UnitIds and BurstLevels are read at the same index, so BurstLevels needs at
                // least as many entries as UnitIds.
                var unitId = entity.UnitIds[i];
                var burstLevel = entity.BurstLevels[i];
                // Each icon is built from a unit entity created from just the unit ID and burst
                // level.
                var icon = UnitIcon.GetInstance(
                    UnitService.Instance.CreateEmptyUnitEntity(unitId, 0, burstLevel),
                    Icons.transform);
                icon.ShowLeaderIcon(unitId == entity.LeaderUnitId);
                icon.IsLongClickable = false;
            }

            // Pads the row to six slots: four units give two empty icons, and six or more give
            // none.
            for (var i = entity.UnitIds.Count; i < 6; i++)
            {
                var icon = Instantiate(_unitIcon, Icons.transform);
                icon.IsLongClickable = false;
                icon.LoadEmptyIcon();
            }

            // The guardian icon is added to the same container after the six unit slots.
            if (entity.GuardianId != null)
            {
                var item = ItemService.Instance.GetMasterItem(ItemType.Guardian, entity.GuardianId.Value);
                CommonComponentPrefabCache.Instance.MakeItemIcon(Icons.transform, item);
            }
        }

        private void SetGuestSquadInfo(GuestSquadEntity entity)
        {
            friendNameText.text = entity.GuestName;
            totalPowerText.text = $"{entity.TotalPowerOnServer}";

            // 編成ユニットアイコン表示
            foreach (var unit in entity.Units)
            {
                var icon = UnitIcon.GetInstance(
                    UnitService.Instance.CreateEmptyUnitEntity(unit.UnitId, 0, (int)unit.UnitEntity.BurstMedalLevel), 
                    Icons.transform);
                icon.ShowLeaderIcon(unit.UnitId == entity.LeaderUnitId);
                icon.IsLongClickable = false;
            }

            // Uses the same six-slot padding as the friend path.
            for (var i = entity.Units.Count; i < 6; i++)
            {
                var icon = Instantiate(_unitIcon, Icons.transform);
                icon.IsLongClickable = false;
                icon.LoadEmptyIcon();
            }

            if (entity.Guardian != null)
            {
                var item = ItemService.Instance.GetMasterItem(ItemType.Guardian, entity.Guardian.GuardianId.Value);
                CommonComponentPrefabCache.Instance.MakeItemIcon(Icons.transform, item);
            }
        }

        protected override void OnPanelUndeploy()
        {
        }
    }
}
