/*
 * Scene model component that holds one SampleGuardian, created with the component, as public
 * state; its ISceneModel Initialize, Finalize and Load hooks do nothing.
 */
using UnityEngine;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Service;

namespace Gemini
{
	public class PartyGuardianDetailModel : MonoBehaviour, ISceneModel
    {
		public global::SampleGuardian guardian= new global::SampleGuardian();
		public void Initialize(SceneModel model)
        {
          
        }

        public void Finalize(SceneModel model)
        {
        
            
        }

        public void Load(SceneModel model)
        {
           
        }

    }
}
