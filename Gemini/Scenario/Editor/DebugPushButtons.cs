/*
 * A MonoBehaviour that holds serialized references to the scenario dialog, a text asset, input
 * binding, a screen and a stop dialog for the scenario editor's debug buttons. Its TextAsset
 * setter ignores null, so a previously assigned asset is kept. ShowStopDialog only activates the
 * stop dialog's GameObject; handling the user's choice happens through that dialog's own callback.
 */
using System.Threading.Tasks;
using GeServerAgent.Utility;
using UnityEngine;

namespace Gemini.Scenario.Editor
{
    /// <summary>
    /// シナリオエディタのデバッグボタン
    /// </summary>
    public class DebugPushButtons : MonoBehaviour
    {
        [SerializeField]
        private ScenarioMainDialog _scenarioMainDialog;
        [SerializeField]
        private TextAsset textAsset;

        [SerializeField]
        private CommonInputBinder inputBind;
        [SerializeField]
        private CommonInputModel inputModel;

        [SerializeField]
        public int StartIndex;

        [SerializeField]
        private ViewScreen screen;

        [SerializeField]
        private StopDialog stopDialog;

        /// <summary>
        /// Write-only: assigning null is silently ignored, so the serialized asset survives a null
        /// assignment.
        /// </summary>
        public TextAsset TextAsset { set { if (value != null) { textAsset = value; } } }

        // Use this for initialization
        void Start()
        {

        }

        /// <summary>
        /// シナリオ再生停止確認時のポップアップ表示を実装
        /// </summary>
        public void ShowStopDialog()
        {
            // Only activates the object; the stop action itself runs when the dialog invokes its
            // OnClickStop callback.
            stopDialog.gameObject.SetActive(true);
        }

        /// <summary>
        /// エディタ編集結果反映
        /// </summary>
        public async Task OnPlayScenario()
        {
        }
    }
}
