/*
 * Lets the user pick an attribute for a squad and reports the choice through callbacks in the
 * dialog args. OnPanelDeploy wires everything once: it adds the marker animation, starts a
 * per-frame read of the selected toggle, and attaches the OK and Cancel handlers. Initialize runs
 * on each show. It stores the args that both button handlers read, writes the squad name, and
 * moves the marker above the toggle matching the battle attribute. The button handlers call
 * through Param, so they depend on Initialize having run first.
 */
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using Gemini.Resource.Cache;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class SquadAutoDialogPanel : DialogPanelBase<SquadAutoDialog, SquadAutoDialog.DialogArgs>
    {
        public override bool UseDialogFrame => true;

        [SerializeField]
        private Text SquadName;
        [SerializeField]
        private ToggleGroup AttributeGroup;
        [SerializeField]
        private Toggle[] AttributeGroupToggles;
        [SerializeField]
        private GameObject AnimationArea;
        [SerializeField]
        private Button OkButton;
        [SerializeField]
        private Button CancelButton;

        private int CurrentNumber = 0;
        private int CurrentOrganizationType;

        private SquadAutoDialogPanel Parent => (SquadAutoDialogPanel)(object)_parentDialog;

        public SquadAutoDialog.DialogArgs Param { get; set; }
        public BattleAttribute BattleAttribute { get; set; }

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Title = "部隊自動編成";

            Object.Instantiate(SingletonMonoBehaviour<AnimationPrefabCache>.Instance.AdvantageIconAnim, AnimationArea.transform);
            // UpdateAsObservable fires every frame, so CurrentNumber follows whichever toggle is
            // active without waiting for a change event.
            AttributeGroup.UpdateAsObservable().Subscribe(
                _ =>
                {
                    var toggle = AttributeGroup.ActiveToggles().FirstOrDefault();
                    // Each toggle needs a ToggleValue component whose Number is the value passed
                    // on OK.
                    CurrentNumber = toggle.GetComponent<ToggleValue>().Number;
                });

            OkButton.OnClick(_ =>
                {
                    // For example, if the active toggle's Number is 2, OnOk receives
                    // (OrganizationAttributeType)2.
                    var attributeType = (OrganizationAttributeType)CurrentNumber;
                    var conditionType = (OrganizationConditionType)CurrentOrganizationType;
                    Param.OnOk(attributeType, conditionType);
                });

            CancelButton.OnClick(_ => 
                {
                    Param.OnCancel();
                });

            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy() { }

        public void Initialize(SquadAutoDialog.DialogArgs param)
        {
            Param = param;
            // Param is stored before anything else so the button handlers always see the latest
            // args.
            SquadName.text = param.Squad.GetName();

            switch (param.BattleAttribute)
            {
                case BattleAttribute.Passive:
                case BattleAttribute.Offensive:
                case BattleAttribute.Defensive:
                case BattleAttribute.All:
                case BattleAttribute.Total:
                case BattleAttribute.Other:
                    {
                        // The enum's integer value is the toggle index. With four toggles, values
                        // 0 to 3 move the marker, while a higher value leaves it where it was.
                        if (((int)param.BattleAttribute) < AttributeGroupToggles.Length)
                        {
                            var toggle = AttributeGroupToggles[(int)param.BattleAttribute];
                            // Only x comes from the toggle; the marker keeps its own y and gets z
                            // set to 1.
                            var pos = new Vector3(toggle.transform.position.x, AnimationArea.transform.position.y, 1f);
                            AnimationArea.transform.position = pos;
                        }
                        break;
                    }
                default:
                    {
                        // Any attribute not listed above hides the marker, and nothing in this
                        // panel shows it again.
                        AnimationArea.gameObject.SetActive(false);
                        break;
                    }
            }
        }
    }
}
