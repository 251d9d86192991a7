/*
 * Plays a splash particle effect at the fishing float's ripple position and hides it again, doing
 * nothing when the particle option is switched off. Deploy and undeploy have no work to do and
 * finish at once.
 */
using System.Threading.Tasks;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Fishing.Animation
{
    public class FishingAnimationPanel : DeployableComponentBase
    {
        [SerializeField]
        GameObject splashParticleObj;
        
        [SerializeField]
        Animator floatRippleObj;
        public Animator FloatRippleObj => floatRippleObj;
        

        public void OnStartSplash(Vector3 scale, float lifeTimeRatio)
        {
            if (!OptionService.Instance.OptionData.IsEnabledParticleSystem)
            {
                return;
            }

            var main = splashParticleObj.GetComponent<ParticleSystem>().main;
            // The base lifetime of 0.4 is scaled by the given ratio; for example, a ratio of 0.5
            // gives particles that live 0.2.
            main.startLifetime = 0.4f * lifeTimeRatio;

            splashParticleObj.transform.localScale = scale;
            splashParticleObj.SetActive(true);
            // The splash is placed on the ripple animator's world position, so it appears wherever
            // the float currently is.
            splashParticleObj.transform.position = FloatRippleObj.transform.position;
        }

        public void OnResetSplash()
        {
            splashParticleObj.SetActive(false);
        }
        
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }
    }
}
