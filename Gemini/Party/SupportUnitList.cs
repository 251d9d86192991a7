/*
 * A list of support slot icons built on ListBase. AddIcon clones the serialized prefab,
 * initializes and fills it, then registers it in the list body keyed by its slot number. OnDeploy
 * sizes the list's RectTransform to the layout option after the base deployment has finished.
 */
using System.Threading.Tasks;
using GeServerAgent.Model;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service.ApiTask;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Gemini.Party {
    public class SupportUnitList : ListBase {

        public override string DefaultEmptyText {
            get { return string.Empty; }
        }

        /// <summary>
        /// サポートユニットのアイコンを追加する。
        /// </summary>
        public SupportIcon AddIcon(int slotNumber, UnitEntity unit, SupportIcon.State state) {
            // Initialize must run before Refresh so that the slot number captured by the click
            // handlers is already set.
            var icon = Instantiate(supportIcon);
            icon.Initialize(slotNumber, state);
            icon.Refresh(unit);
            // The key is the slot number as text; for example, slot 3 is stored under "3".
            _listBody.Add(slotNumber.ToString(), icon);
            return icon;
        }

        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption) {
            // The size is applied only after the base deploy completes, so the width and height
            // from layoutOption are the last values set.
            await base.OnDeploy(deployer, layoutOption);
            var rectTransform = GetComponent<RectTransform>();
            rectTransform.SetWidth(layoutOption.Width);
            rectTransform.SetHeight(layoutOption.Height);
        }

        protected override Vector2 ListSpacing {
            get {
                // Leaves 15 units between icons, both horizontally and vertically. ListPadding
                // below adds 15 on every edge.
                return new Vector2(15, 15);
            }
        }

        protected override RectOffset ListPadding {
            get {
                return new RectOffset(15, 15, 15, 15);
            }
        }

        [SerializeField]
        private SupportIcon supportIcon;
    }
}
