/*
 * Hosts the creation/disassembly dialog. On deploy it creates its single panel from the prefab. On
 * each show it loads the recipe list for the given recipe type and then opens the creation or
 * disassembly sub-panel. ShowParameter carries those two values.
 */
using System.Threading.Tasks;
using UnityEngine;
using GeServerAgent.Model.Entity.Define;

namespace Gemini
{
#pragma warning disable 0649
#pragma warning disable 4014
#pragma warning disable 4014
    public class CreationDialog : DialogComponentBase<CreationDialog.ShowParameter>
    {
        [SerializeField] CreationDialogPanel creationDialogPanelPrefab;
        public CreationDialogPanel _creationDialogPanel;

        protected override async Task OnDialogDeploy()
        {
            if (null == _creationDialogPanel)
            {
                // The panel is deployed only when none exists; undeploy clears the reference, so
                // the next deploy creates a new one.
                _creationDialogPanel = await creationDialogPanelPrefab.Deploy(creationDialogPanelPrefab, this, new LayoutOption());
            }
        }

        protected override void OnDialogUndeploy()
        {
            _creationDialogPanel = null;
        }

        protected override void OnDialogShow(ShowParameter param)
        {
            _creationDialogPanel.InitializeCreationList(param.recipeType);
            // OnShowPanel returns a Task that is not awaited here, and warning 4014 is disabled
            // above for this.
            _creationDialogPanel.OnShowPanel(param.isCreation);
        }

        /// <summary>
        /// ダイアログが非表示になる場合に実行されるイベント
        /// </summary>
        protected override void OnDialogHide() { }


        public class ShowParameter
        {
            public bool isCreation;
            public RecipeType recipeType;

            public ShowParameter(bool isCreation, RecipeType recipeType)
            {
                this.isCreation = isCreation;
                this.recipeType = recipeType;
            }
        }
    }
}
