/*
 * On start, if the screen is wider than the default aspect, this object's transform is passed to
 * ScreenUtil for resizing; otherwise nothing changes.
 */
using GeServerAgent.Model.Service;
using Gemini;
using Gemini.Resource.Sound;
using UniRx;
using UnityEngine;

namespace Gemini
{
    public class HomeFooterGlobalMenuChageScale : MonoBehaviour {
        void Start() {
            if (ScreenUtil.ScreenIsWiderAspectThanDefault()) {
                ScreenUtil.TryResizeForWiderScreen(gameObject.transform);
            }
        }        
    }
}
