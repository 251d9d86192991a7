/*
 * A list icon for the area-selection screen, built on QuestIconBase, that exposes its banner
 * image, its name label and a notification badge for other code to fill and toggle. Setting
 * AreaName writes straight into the label's text. The icon key is the Id formatted as text with no
 * padding or prefix, so an Id of 12 gives "12". Selecting, deselecting and Initilize change
 * nothing on this icon.
 */
using Gemini;
using UnityEngine;
using UnityEngine.UI;

using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Entity.ViewModel.Party;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using UnityEngine.Events;

namespace Gemini
{
    /// <summary>
    /// エリア選択画面のアイコンのクラス
    /// </summary>
    public class AreaIcon : QuestIconBase
    {
        [SerializeField] private Image banner;                       // バナー画像
        [SerializeField] private Text areaName;                    // エリア名
        [SerializeField] private GameObject notificationBadge;        // お知らせバッチ

        public Image Banner
        {
            get
            {
                return banner;
            }
        }

        public string AreaName
        {
            get { return areaName.text; }
            set { areaName.text = value; }
        }

        public GameObject NotificationBadge
        {
            // Returned as the GameObject itself, so callers show or hide the badge with SetActive.
            get { return notificationBadge; }
        }

        /// <summary>
        /// The key is the id written as decimal text.
        /// </summary>
        public override string GetIconKey()
        {
            return string.Format("{0}", Id);
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Initilize()
        {
        }

        protected override void OnSelect()
        {
        }

        protected override void OnUnselect()
        {
        }
    }
}
