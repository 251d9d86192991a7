/*
 * Hosts the automatic party formation panel as a dialog and passes the caller's args to it.
 * ShowDialog deploys the dialog through the prefab cache, stores it in a static field and shows
 * it. Showing passes the args to the panel's Initialize. The panel is created on the first deploy
 * with a layout height of 640 and is reused while the field holds it. Undeploy clears the static
 * reference, so HideDialog does nothing after that.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using Gemini.Resource.Cache;
using UnityEngine;

namespace Gemini
{
   /// <summary>
   /// 属性選択ダイアログ
   /// </summary>
   public class PartyAutoDialog : DialogComponentBase<PartyAutoDialog.DialogArgs>
   {
      public class DialogArgs
      {
         public BattleAttribute BattleAttribute { get; set; }
         public Action OnCancel;
         public Action<
            OrganizationAttributeType,
            OrganizationAttributeType,
            OrganizationConditionType,
            bool
         > OnOk;
      }
      
      [SerializeField] private PartyAutoDialogPanel dialogPanelPrefab;
      private PartyAutoDialogPanel _dialogPanel;
      
      /////// ダイアログとして外部から表示する際に使用するメソッド //////////////////////////////

      private static PartyAutoDialog _dialogInstance;
      /// <summary>
      /// The deployer is cast through object, so the cast fails at runtime if the deployer is not a
      /// MonoBehaviour.
      /// </summary>
      internal MonoBehaviour Parent => (MonoBehaviour) (object) this.Deployer;
      
      public static async Task ShowDialog(DialogArgs args, IDeployerComponent deployer)
      {
         // Every call deploys again and overwrites the stored instance; it does not reuse an
         // existing one.
         _dialogInstance = await SingletonMonoBehaviour<DialogPrefabCache>.Instance.DeployPartyAutoDialog(deployer);
         _dialogInstance.Show(args);
      }

      public static void HideDialog()
      {
         // The field is null when the dialog was never shown or has been undeployed, and the call
         // then has no effect.
         if (_dialogInstance != null)
         {
            _dialogInstance.Hide();
         }
      }

      protected override void OnDialogHide()
      {
      }

      protected override async Task OnDialogDeploy()
      {
         // The panel is deployed only while the field is empty, so a repeated deploy keeps the
         // panel that already exists.
         if (_dialogPanel == null)
         {
            var layout = new LayoutOption()
            {
               Height = 640
            };
            _dialogPanel =
               await dialogPanelPrefab.Deploy<PartyAutoDialogPanel>(dialogPanelPrefab, this, layout);
         }
      }

      protected override void OnDialogShow(DialogArgs param)
      {
         _dialogPanel.Initialize(param);
      }

      protected override void OnDialogUndeploy()
      {
         _dialogInstance = null;
      }
   }
}
