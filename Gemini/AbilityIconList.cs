/*
 * Builds a list of ability icons from prefab instances and keys each one by its ability id so
 * FindIcon can return it. Only abilities whose time window covers the server clock are added.
 */
using System;
using GeServerAgent.Model.Entity.ViewModel.Ability;
using static GeServerAgent.ServerProvider;
using Gemini;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class AbilityIconList : ListBase
    {


        public override String DefaultEmptyText => "表示可能なアビリティがありません";

        [SerializeField]
        AbilityIcon AbilityIconPrefab;
        /// <summary>
        /// AddIcon reads this when it creates an icon, so IsShort must be set before icons are
        /// added; icons created earlier keep their size.
        /// </summary>
        bool isShort = false;

        void Start()
        {
            this.ListBody.GridLayoutGroup.padding.left = 7;
        }

        public AbilityIcon AddIcon(AbilityEntity ability)
        {
            var now = GeServerAgent.ServerProvider.Model.Time.NowOnServer;
            var icon = UnityEngine.Object.Instantiate<AbilityIcon>(AbilityIconPrefab);
            if(isShort){
                icon.GetComponent<RectTransform>().sizeDelta = new Vector2(500, 140);
            }
            
            // A null StartAt means the ability has no window; otherwise the server time must lie
            // strictly between StartAt and EndAt. An icon outside the window is still instantiated
            // and returned, but it is not refreshed or put in the list.
            if(ability.StartAt == null ||
               (ability.StartAt < now &&
               ability.EndAt > now))
            {
                icon.Refresh(ability);
                _listBody.Add(ability.AbilityId.ToString(), icon);
            }

            return icon;
        }

        public AbilityIcon FindIcon(long abilityId)
        {
            IconBase icon = _listBody.Find(abilityId.ToString());
            if (null != icon)
            {
                return (AbilityIcon)icon;
            }
            return null;
        }
        public bool IsShort { 
            set{
                isShort = value;
            } 
        }
    }
}
