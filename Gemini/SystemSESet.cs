/*
 * Maps each SystemSE value to a sound-effect setting assigned in the inspector on an asset created
 * from the Create menu. GetSESetting is a switch over twelve fields. A value with no case returns
 * null, and a field that was never assigned is returned as it stands.
 */
using UnityEngine;

namespace Gemini
{
    [CreateAssetMenu(menuName = "Gemini/SystemSE")]
    public class SystemSESet : ScriptableObject
    {
        [SerializeField]
        private SESetting button;
        [SerializeField]
        private SESetting cancel;
        [SerializeField]
        private SESetting select;
        [SerializeField]
        private SESetting unselect;
        [SerializeField]
        private SESetting getItem;
        [SerializeField]
        private SESetting useItem;
        [SerializeField]
        private SESetting coin;
        [SerializeField]
        private SESetting buy;
        [SerializeField]
        private SESetting reward;
        [SerializeField]
        private SESetting startQuest;
        [SerializeField]
        private SESetting like;
        [SerializeField]
        private SESetting dislike;

        /// <summary>
        /// Callers need a null check, because an unmapped SystemSE value gives null here instead of
        /// an exception.
        /// </summary>
        public SESetting GetSESetting(SystemSE se)
        {
            switch(se)
            {
                case SystemSE.Button: return button;
                case SystemSE.Cancel: return cancel;
                case SystemSE.Select: return select;
                case SystemSE.Unselect: return unselect;
                case SystemSE.GetItem: return getItem;
                case SystemSE.UseItem: return useItem;
                case SystemSE.Coin: return coin;
                case SystemSE.Buy: return buy;
                case SystemSE.Reward: return reward;
                case SystemSE.StartQuest: return startQuest;
                case SystemSE.Like: return like;
                case SystemSE.Dislike: return dislike;
                default: return null;
            }
        }
    }
}
