/*
 * Panel for the multi-squad guest dialog. OK gathers the numbers of every checked squad toggle,
 * plus the first active toggle of the attribute and option groups, each turned into its enum, and
 * passes them to OnOk. Cancel calls OnCancel. Initialize only stores the arguments that the
 * handlers read when clicked.
 */
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using static GeServerAgent.ServerProvider;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity;

namespace Gemini;
public class GuestSquadAutoDialogPanel : DialogPanelBase<GuestSquadAutoDialog, GuestSquadAutoDialog.DialogArgs>
{
    [SerializeField] private List<Toggle> SquadToggles;

    [SerializeField] private ToggleGroup AttributeGroup;
    [SerializeField] private ToggleGroup OptionGroup;
    [SerializeField] private Button OkButton;
    [SerializeField] private Button CancelButton;
    public override bool UseDialogFrame => true;
    private GuestSquadAutoDialog Parent => (GuestSquadAutoDialog)_parentDialog;
    public GuestSquadAutoDialog.DialogArgs Param { get; set; }
    protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
    {
        Title = "ゲスト部隊自動編成";
        OkButton.OnClick(_ =>
        {
            // Numbers come from each toggle's ToggleValue, in the list's order. The list is empty
            // when no squad is checked.
            var squadNumbers = SquadToggles.Where(s => s.isOn).Select(s => s.GetComponent<ToggleValue>().Number).ToList();
            var attribute = (OrganizationAttributeType)AttributeGroup.ActiveToggles().FirstOrDefault().GetComponent<ToggleValue>().Number;
            var option = (OrganizationOptionStatusType)OptionGroup.ActiveToggles().FirstOrDefault().GetComponent<ToggleValue>().Number;
            Param.OnOk(squadNumbers, attribute, option);
        });

        CancelButton.OnClick(_ =>
        {
            Param.OnCancel();
        });
        return Task.CompletedTask;
    }

    protected override void OnPanelUndeploy()
    {
    }

    public void Initialize(GuestSquadAutoDialog.DialogArgs param)
    {
        Param = param;
    }
}
