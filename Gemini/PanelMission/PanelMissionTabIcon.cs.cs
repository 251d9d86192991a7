/*
 * Tab button for one mission sheet: a visible off image marks it unselected, and a click calls
 * whatever OnClickTab holds at that moment.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.PanelMission
{
    public class PanelMissionTabIcon : MonoBehaviour
    {
        [SerializeField]
        private Button tabButton;

        [SerializeField]
        private GameObject buttonOffImage;

        [SerializeField]
        private Text missionTitleText;

        public Action OnClickTab { get; set; }

        public void Bind()
        {
            // OnClickTab is read at click time, so it can be assigned after Bind.
            this.tabButton.OnClick(_ =>
            {
                OnClickTab?.Invoke();
            });
        }

        /// <summary>
        /// このボタンがアクティブかどうか
        /// </summary>
        public bool IsActive()
        {
            // Active means the off image is hidden.
            return !buttonOffImage.activeSelf;
        }

        /// <summary>
        /// offの表示を切り替える
        /// </summary>
        public void ShowButtonOffImage(bool show)
        {
            // SetActive is called only when the state actually changes.
            if (buttonOffImage.activeSelf != show)
            {
                buttonOffImage.SetActive(show);
            }
        }

        /// <summary>
        /// テキストをセットする
        /// </summary>
        public void SetMissionTitleText(string titleText)
        {
            missionTitleText.text = titleText;
        }

    }
}
