/*
 * Panel for the single guest squad dialog. Initialize stores the arguments and shows the guest
 * squad's name as the heading. OK reads the first active toggle in each group, turns its
 * ToggleValue number into the matching enum and passes both values to OnOk. Cancel calls OnCancel.
 */
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using static GeServerAgent.ServerProvider;
using static GeServerAgent.ServerProvider.Model;
using GeServerAgent.Model.Entity.Define;


namespace Gemini;
public class GuestSingleSquadAutoDialogPanel : DialogPanelBase<GuestSingleSquadAutoDialog, GuestSingleSquadAutoDialog.DialogArgs>
{
    [SerializeField] private Text HeadingText;

    [SerializeField] private ToggleGroup AttributeGroup;
    [SerializeField] private ToggleGroup OptionGroup;
    [SerializeField] private Button OkButton;
    [SerializeField] private Button CancelButton;
    public override bool UseDialogFrame => true;
    private GuestSingleSquadAutoDialog Parent => (GuestSingleSquadAutoDialog)_parentDialog;
    public GuestSingleSquadAutoDialog.DialogArgs Param { get; set; }
    protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
    {
        Title = "ゲスト部隊自動編成";

        // Param is read when the button is clicked, so the handler uses the arguments from the
        // most recent Initialize.
        OkButton.OnClick(_ =>
        {
            // The toggle's Number is cast straight to the enum, so each ToggleValue must carry a
            // valid enum value.
            var attribute = (OrganizationAttributeType)AttributeGroup.ActiveToggles().FirstOrDefault().GetComponent<ToggleValue>().Number;
            var option = (OrganizationOptionStatusType)OptionGroup.ActiveToggles().FirstOrDefault().GetComponent<ToggleValue>().Number;
            Param.OnOk(attribute, option);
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

    public void Initialize(GuestSingleSquadAutoDialog.DialogArgs param)
    {
        Param = param;
        HeadingText.text = Model.Party.GetSquadName(Param.SquadNumber, true);
    }
}
