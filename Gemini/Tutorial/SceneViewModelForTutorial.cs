/*
 * Exposes one common dialog layer for the tutorial, created with this object, so every caller gets
 * the same relay.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Tutorial
{
    public class SceneViewModelForTutorial
    {
        private CommonDialogLayerForTutorial _commonDialogLayer = new CommonDialogLayerForTutorial();
        ///<summary>汎用ダイアログのレイヤー</summary>
        public CommonDialogLayerForTutorial CommonDialogLayer { get { return _commonDialogLayer; } }
    }
}
