/*
 * Holds up to three squad objects, one per fixed slot transform. SetSquad hides whichever squad
 * was already in the chosen slot, reparents the new one to that slot at its local origin, and
 * shows it.
 */
using UnityEngine;
using GeServerAgent.Model.Entity.ViewModel.Expedition;

namespace Gemini
{
    public class ExpeditionSquadGroup : MonoBehaviour
    {
        [SerializeField]
        private Transform squadPos1;

        [SerializeField]
        private Transform squadPos2;

        [SerializeField]
        private Transform squadPos3;

        private ExpeditionSquadObject expeditionSquad1;
        private ExpeditionSquadObject expeditionSquad2;
        private ExpeditionSquadObject expeditionSquad3;

        public void SetSquad(ExpeditionSquadObject squad, int position)
        {
            Transform posParent = null;
            if(position == 1)
            {
                posParent = squadPos1;

                expeditionSquad1?.gameObject.SetActive(false);
                expeditionSquad1 = squad;
            }
            else if (position == 2)
            {
                posParent = squadPos2;

                expeditionSquad2?.gameObject.SetActive(false);
                expeditionSquad2 = squad;
            }
            else if (position == 3)
            {
                posParent = squadPos3;

                expeditionSquad3?.gameObject.SetActive(false);
                expeditionSquad3 = squad;
            }

            // For a position other than 1, 2 or 3, no slot field changes and posParent stays null,
            // so the squad is moved to the scene root.
            squad.gameObject.transform.SetParent(posParent);
            squad.transform.localPosition = Vector3.zero;
            squad.gameObject.SetActive(true);
        }
    }
}
