/*
 * A panel where the player picks an attribute for the first member, an attribute for the other
 * members, an organization condition and a support flag, and returns them through the dialog args'
 * callbacks. At deploy it places an advantage-icon animation under each of two animation areas. It
 * also subscribes to the three toggle groups, copying each group's active ToggleValue number into
 * a field on every frame. The OK button casts those numbers to the enum types and passes them,
 * together with the support toggle state, to OnOk. Initialize must run before OK or cancel is
 * pressed, because both read Param. Initialize also moves the animation areas above the toggle for
 * the battle attribute, or hides them.
 */
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.Define;
using Gemini.Resource.Cache;
using System.Threading.Tasks;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using System;

namespace Gemini
{
   /// <summary>
   /// 属性選択ダイアログのパネル
   /// </summary>
   public class PartyAutoDialogPanel : DialogPanelBase<PartyAutoDialog,PartyAutoDialog.DialogArgs>
   {
      /// <summary>
      /// These three fields hold the ToggleValue.Number of each group's active toggle. The
      /// per-frame subscriptions refresh them, and the OK handler casts them to enums.
      /// </summary>
      private int CurrentNumberFirst;
      private int CurrentNumberOthers;
      private int CurrentOrganizationType;
      
      [SerializeField]
      ToggleGroup AttributeGroupFirst;
      [SerializeField]
      Toggle[] AttributeGroupFirstToggles;
      [SerializeField]
      ToggleGroup AttributeGroupOthers;
      [SerializeField]
      Toggle[] AttributeGroupOthersToggles;
      [SerializeField]
      ToggleGroup OrganizationGroupOthers;
      [SerializeField]
      Toggle WithSupport;
      [SerializeField]
      GameObject AnimationAreaFirst;
      [SerializeField]
      GameObject AnimationAreaOthers;
      [SerializeField]
      Button OkButton;
      [SerializeField]
      Button CancelButton;
      
      public override bool UseDialogFrame => true;

      PartyAutoDialog Parent => _parentDialog;

      public PartyAutoDialog.DialogArgs Param { get; set; }

      public BattleAttribute BattleAttribute { get; set; }

      /// <summary>
      /// 初期化
      /// </summary>
      /// <param name="deployer"></param>
      /// <param name="layoutOption"></param>
      /// <returns></returns>
      protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
      {
         Title = "パーティ自動編成";

         // Each animation is created as a child of its area, so it moves when Initialize
         // repositions the area.
         GameObject.Instantiate(SingletonMonoBehaviour<AnimationPrefabCache>.Instance.AdvantageIconAnim,
            AnimationAreaFirst.transform);
         GameObject.Instantiate(SingletonMonoBehaviour<AnimationPrefabCache>.Instance.AdvantageIconAnim,
            AnimationAreaOthers.transform);
         
         // UpdateAsObservable emits on every Update of the group's GameObject. The field therefore
         // follows the toggle state continuously, not only when the selection changes.
         AttributeGroupFirst.UpdateAsObservable().Subscribe(_ =>
         {
            var toggle = AttributeGroupFirst.ActiveToggles().FirstOrDefault();
            CurrentNumberFirst = toggle.GetComponent<ToggleValue>().Number;
         });
         
         AttributeGroupOthers.UpdateAsObservable().Subscribe(_ =>
         {
            var toggle = AttributeGroupOthers.ActiveToggles().FirstOrDefault();
            CurrentNumberOthers = toggle.GetComponent<ToggleValue>().Number;
         });

         OrganizationGroupOthers.UpdateAsObservable().Subscribe(_ =>
         {
            var toggle = OrganizationGroupOthers.ActiveToggles().FirstOrDefault();
            CurrentOrganizationType = toggle.GetComponent<ToggleValue>().Number;
         });
         
         OkButton.OnClick(_ =>
         {
            // The cast does not check the value: a Number of 2 becomes
            // (OrganizationAttributeType)2 whether or not a member has that value.
            var first = (OrganizationAttributeType) CurrentNumberFirst;
            var others = (OrganizationAttributeType) CurrentNumberOthers;
            var organization = (OrganizationConditionType) CurrentOrganizationType;
            var withSupport = WithSupport.isOn;
            
            Param.OnOk(first, others, organization, withSupport);
         });

         CancelButton.OnClick(_ =>
         {
            Param.OnCancel();
         });
         
         return Task.CompletedTask;
      }

      /// <summary>
      /// 初期化解除
      /// </summary>
      protected override void OnPanelUndeploy()
      {
      }
      
      /// <summary>
      /// ダイアログの表示初期化
      /// </summary>
      /// <param name="param"></param>
      public void Initialize(PartyAutoDialog.DialogArgs param)
      {
         Param = param;

         switch (param.BattleAttribute)
         {
            case BattleAttribute.Fire:
            case BattleAttribute.Water:
            case BattleAttribute.Thunder:
            case BattleAttribute.Earth:
            case BattleAttribute.Light:
            case BattleAttribute.Dark:
               // The attribute's integer value indexes the toggle arrays, so the toggle order must
               // follow the enum's order. For example, an attribute with value 3 uses toggle 3. If
               // the array holds only 3 toggles, the bounds check skips the move and the area
               // stays where it was.
               if ((int) param.BattleAttribute < AttributeGroupFirstToggles.Length)
               {
                  var toggle = AttributeGroupFirstToggles[(int) param.BattleAttribute];
                  // Only x follows the toggle; the area keeps its own y, and z is set to 1.
                  var position = new Vector3(toggle.transform.position.x, AnimationAreaFirst.transform.position.y, 1);
                  AnimationAreaFirst.transform.position = position;
               }

               if ((int) param.BattleAttribute < AttributeGroupOthersToggles.Length)
               {
                  var toggle = AttributeGroupOthersToggles[(int) param.BattleAttribute];
                  var position = new Vector3(toggle.transform.position.x, AnimationAreaOthers.transform.position.y, 1);
                  AnimationAreaOthers.transform.position = position;
               }
               break;
            // Any other attribute hides both animation areas. The attribute cases above do not
            // change whether the areas are active.
            default:
               AnimationAreaFirst.gameObject.SetActive(false);
               AnimationAreaOthers.gameObject.SetActive(false);
               break;
         }
      }
   }
}
