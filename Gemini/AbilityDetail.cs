/*
 * Fills one skill-detail row in a unit's ability area: Initialize takes an ability spec, looks up
 * its icon sprite in the shared ability icon atlas by resource id, and writes the spec's
 * description into the text field. Both serialized references must be assigned in the inspector
 * before Initialize runs.
 */
using GeServerAgent.Model.Entity.ViewModel.Ability;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// ユニット詳細で表示する虎札アビリティエリアの「スキル詳細」の表示管理
    /// </summary>
    public class AbilityDetail : MonoBehaviour
    {
        [SerializeField]
        private Image _abilityIcon = null;

        [SerializeField]
        private Text _effectDetail = null;

        public Image AbilityIcon
        {
            get { return _abilityIcon; }
            set { _abilityIcon = value; }
        }

        public string EffectDetail
        {
            get
            {
                return _effectDetail.text;
            }
            set
            {
                _effectDetail.text = value;
            }
        }

        /// <summary>
        /// 初期化メソッド
        /// </summary>
        /// <param name="spec">IAbilitySpec</param>
        public void Initialize(IAbilitySpec spec)
        {
            // Goes through the AbilityIcon property, so if a caller replaced the Image through its
            // setter, the sprite lands on that Image.
            AbilityIcon.sprite = Resource.Cache.SpriteAtlasCache.Instance.AbilityIconAtlas.GetSprite(spec.IconResourceId);
            EffectDetail = spec.Description;
        }
    }
}
