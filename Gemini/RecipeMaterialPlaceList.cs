/*
 * List of places where a material can be obtained, stacked by a vertical layout group. It adds
 * three kinds of row from serialized prefabs: headers, quest stage rows and other-place rows.
 * Every row is stored in the list body under its display title, so the shown title is also the
 * lookup key.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using GeServerAgent.Model.Entity.ViewModel.Recipe;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Security;
using UniRx;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.Define;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Utility;

namespace Gemini
{
    public class RecipeMaterialPlaceList : ListBase
    {
        [SerializeField]
        private MaterialHeaderIcon headerIcon;

        [SerializeField]
        private MaterialStoryPlaceIcon storyPlaceIcon;

        [SerializeField]
        private MaterialOtherPlaceIcon otherPlaceIcon;

        /// <summary>
        /// Text shown when the list has no rows.
        /// </summary>
        public override string DefaultEmptyText
        {
            get
            {
                return "メインストーリーでは入手できません";
            }
        }

        /// <summary>
        /// Rows stack vertically instead of using the default body type.
        /// </summary>
        protected override BodyType UseBodyType
        {
            get
            {
                return BodyType.VericalLayoutGroup;
            }
        }

        public MaterialPlaceIconBase AddHeaderIcon(string title)
        {
            var icon = Instantiate(headerIcon);

            icon.Initialize(title);

            _listBody.Add(title, icon);

            return icon;
        }

        public MaterialPlaceIconBase AddStoryPlaceIcon(QuestStageEntity stage, string title= "")
        {
            var icon = Instantiate(storyPlaceIcon);
            // An empty title falls back to the stage name, and that resolved text is both shown
            // and used as the key; for example, an empty title with stage name X shows and keys X.
            title = title.Length == 0 ? stage.StageName : title;
            icon.Initialize(title, stage);            

            _listBody.Add(title, icon);
            return icon;
        }

        public MaterialOtherPlaceIcon AddOtherPlaceIcon(string title, MaterialPlaceEnum place)
        {
            var icon = Instantiate(otherPlaceIcon);

            icon.Initialize(title, place);

            _listBody.Add(title, icon);

            return icon;
        }

        
    }
}
