/*
 * Wires the party guardian detail panel's two protect buttons on bind: the on button calls
 * lockButton(false) and the off button calls lockButton(true), each registered through OnClick
 * with 0.5f.
 */
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Model.Service;
using static Gemini.Util;

namespace Gemini
{
	public class PartyGuardianDetailBinder : DefaultBinder
	{
		[SerializeField] private PartyGuardianDetailPanel panel;

		public override void Bind(SceneModel model)
		{
			model.FindModel<PartyGuardianDetailModel>();

            panel.ProteButtonOn.OnClick(_ => {
                panel.lockButton(false);
            }, 0.5f);

            panel.ProteButtonOff.OnClick(_ => {
                panel.lockButton(true);
            }, 0.5f);

        }	
	}
}
