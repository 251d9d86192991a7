/*
 * Sets a button's interactable flag from the tutorial state.
 */
using UnityEngine.UI;
using GeServerAgent.Model.Service;

namespace Gemini.Tutorial
{
    /// <summary>
    /// インタラクティブをチュートリアルに従って有効か無効かを切り替える計算の処理のクラス。
    /// </summary>
    public class TutorialButtonInteractible
    {
        /// <summary>
        /// 有効か無効かを切り替える処理
        /// </summary>
        /// <param name="btn">ボタン</param>
        public void SwitchActivateButton(Button btn)
        {
            // While active, a pending next tutorial gives false and no next tutorial gives true;
            // when the tutorial is inactive, the button is always interactable.
            if (TutorialService.Instance.IsTutorialActive())
            {
                btn.interactable = TutorialService.Instance.GetNextTutorial() == null;
            }
            else
            {
                btn.interactable = true;
            }
        }
    }
}
