/*
 * The button bar of the limit-break screen. OnDeploy wires each of the four buttons to a public
 * Action property. The lambdas read that property at click time, so the owner can assign or swap
 * handlers at any point after deploy. OnDeploy also sets up sprite-swap transitions on the
 * limit-break button using the common atlas. ChangeVisibility chooses which buttons appear for
 * each View step, and SwitchLimitBreakButtonState sets whether the limit-break button can be
 * pressed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;
using static Gemini.Party.PartyLimitBreakViewLayer;

namespace Gemini.Party
{
    public class LimitBreakCommandPanel : DeployableComponentBase
    {
        [SerializeField]private Button okButton = null;
        [SerializeField]private Button detailButton = null;
        [SerializeField]private Button materialButton = null;
        [SerializeField]private Button limitBreakButton = null;
        [SerializeField]private Text limitBreakText = null;
        /// <summary>
        /// Indexed by ButtonPush: element 0 is the enabled sprite and element 1 the disabled one,
        /// so the list needs at least two entries.
        /// </summary>
        [SerializeField]private List<Sprite> limitButtonSprite = null;
        
        public System.Action OnOkButtonClick { get; set; } = null;
        public System.Action OnDetailClick { get; set; } = null;
        public System.Action OnMaterialClick { get; set; } = null;
        public System.Action OnLimitBreakClick { get; set; } = null;
        public string LimitBreakText 
        {
            get => limitBreakText.text;
            set => limitBreakText.text = value;
        }

        /// <summary>
        /// The On sprite is always set first, so a call with true replaces the Off sprite from an
        /// earlier false. When disabling, the text turns white and its first two Outline components
        /// get black at 128/255 alpha. The text therefore needs at least two Outline components, or
        /// the indexing throws.
        /// </summary>
        public void SwitchLimitBreakButtonState(bool state)
        {
            limitBreakButton.interactable = state;
            limitBreakButton.image.sprite = limitButtonSprite[(int)ButtonPush.On];
            if (!state)
            {
                limitBreakButton.image.sprite = limitButtonSprite[(int) ButtonPush.Off];
                limitBreakText.color = new Color(1, 1, 1, 1);
                var components = limitBreakText.GetComponents<Outline>();
                components[0].effectColor = new Color(0, 0, 0, 128 / 255f);
                components[1].effectColor = new Color(0, 0, 0, 128 / 255f);
            }
        }
        
        /// <summary>
        /// Values match positions in limitButtonSprite.
        /// </summary>
        private enum ButtonPush
        {
            On,
            Off
        }
        
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Uses a null-conditional invoke, so a click with no handler assigned does nothing.
            okButton.OnClick((Button button) =>
            {
                OnOkButtonClick?.Invoke();
            });
            
            detailButton.OnClick((Button button) =>
            {
                OnDetailClick?.Invoke();
            });
            
            materialButton.OnClick((Button button) =>
            {
                OnMaterialClick?.Invoke();
            });
            
            limitBreakButton.OnClick((Button button) =>
            {
                OnLimitBreakClick?.Invoke();
            });
            
            // With SpriteSwap, only the disabled state shows a different atlas sprite. Highlighted
            // and pressed reuse the normal sprite, so the button does not change on hover or
            // press.
            limitBreakButton.transition = Selectable.Transition.SpriteSwap;
            var spriteAtlas = SpriteAtlasCache.Instance.CommonComponentAtlas;
            limitBreakButton.image.sprite = spriteAtlas.GetSprite("Common_Button_01Button_on");
            var spriteState = new SpriteState
            {
                disabledSprite = spriteAtlas.GetSprite("Common_Button_03Button_03"),
                highlightedSprite = spriteAtlas.GetSprite("Common_Button_01Button_on"),
                pressedSprite = spriteAtlas.GetSprite("Common_Button_01Button_on")
            };
            limitBreakButton.spriteState = spriteState;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Affects only the OK button; the other buttons keep their current interactable state.
        /// </summary>
        public void SetButtonInteractalbe(bool interactable)
        {
            okButton.interactable = interactable;
        }

        /// <summary>
        /// UnitList shows only OK, and only when a unit is selected. Selected shows only the
        /// limit-break button. SkillDetail shows the material and limit-break buttons. The detail
        /// button stays hidden in every case, and any other View value leaves all buttons
        /// unchanged.
        /// </summary>
        public void ChangeVisibility(View status, bool isSelectedUnit)
        {
            switch (status)
            {
                case View.UnitList:
                    okButton.gameObject.SetActive(isSelectedUnit);
                    detailButton.gameObject.SetActive(false);
                    materialButton.gameObject.SetActive(false);
                    limitBreakButton.gameObject.SetActive(false);
                    break;
                case View.Selected:
                    okButton.gameObject.SetActive(false);
                    detailButton.gameObject.SetActive(false);
                    materialButton.gameObject.SetActive(false);
                    limitBreakButton.gameObject.SetActive(true);
                    break;
                case View.SkillDetail:
                    okButton.gameObject.SetActive(false);
                    detailButton.gameObject.SetActive(false);
                    materialButton.gameObject.SetActive(true);
                    limitBreakButton.gameObject.SetActive(true);
                    break;
            }
        }
        
        public override void OnUndeploy()
        {
        }
    }
}
