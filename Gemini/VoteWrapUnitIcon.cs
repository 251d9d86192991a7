/*
 * Unit vote cell with a point text. A long click opens a detail dialog for the cell's unit showing
 * only the profile tab, unless the cell's data marks the unit as not long clickable.
 */
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class VoteWrapUnitIcon : WrapUnitIcon
    {
        [SerializeField]
        private Text point;

        public void SetPoint(long quantity)
        {
            point.text = quantity.ToString();
        }

        protected override void OnLongClick(Button btn)
        {

            if (!Data.IsLongClickable) return;

            // The scene model is looked up in the scene on every long click.
            var sceneModel = FindObjectOfType<SceneModel>();
            sceneModel.View.ShowDialog(new DetailDialogArgs
            {
                dataId = Data.Unit.PlayerUnitId,
                unit = Data.Unit,
                dataType = DetailDataType.VoteUnit,
                isOnlyProfileTab = true,
            });

        }
    }
}
