/*
 * Holds the present rows of a scroll list. AddIcon records the entity in Entities, instantiates a
 * row from the prefab, refreshes it and registers it under the present id text as the key.
 * FindIcon looks a row up by that same key.
 */
using System.Collections.Generic;
using GeServerAgent.Model.Entity.ViewModel.Present;
using UnityEngine;
using GeServerAgent.Model.Service;

namespace Gemini
{
    public class PresentEntityList : ListBase
    {
        [SerializeField] private PresentEntityIcon presentIcon;

        /// <summary>
        /// The owning panel clears this list separately from the list body, so the two must be
        /// cleared together to stay in step.
        /// </summary>
        public List<PresentEntity> Entities = new List<PresentEntity>();

        public override string DefaultEmptyText => "";

        public PresentEntityIcon AddIcon(PresentEntity present)
        {
            Entities.Add(present);
            var icon = Object.Instantiate(presentIcon);
            icon.Refresh(present);
            _listBody.Add(present.PlayerPresentId.ToString(), icon);
            return icon;
        }

        public void ApplyFilter(IEnumerable<PlayerDataFilterType> filterTypes)
        {

        }

        public PresentEntityIcon FindIcon(long presentId)
        {
            var icon = _listBody.Find(presentId.ToString());
            // Returns null when no row has the key or when the row is not a PresentEntityIcon.
            return icon != null ? icon as PresentEntityIcon : null;
        }
    }
}
