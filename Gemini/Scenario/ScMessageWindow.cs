/*
 * Changes the message window's frame design and position, then advances at once. OnStart passes
 * the window type to OnChangeWindowFrame. It passes the position type, the scenario canvas size
 * and the stored offset to SetWindowPosition.
 */
using UnityEngine;

namespace Gemini.Scenario
{
    public class ScMessageWindow : ScenarioCommand
    {
        //パネルのデザインを切り替えるタイプ
        [SerializeField]
        [Tooltip("ウィンドウのデザインタイプ")]
        private string windowType;

        //パネルの表示位置を切り替えるタイプ
        [SerializeField]
        [Tooltip("ウィンドウの表示位置")]
        private string windowPositionType;

        //表示位置からのX座標（LevelGridのカラム単位）
        [SerializeField]
        [Tooltip("表示位置からのX座標")]
        private float offsetX;

        //表示位置からのY座標（LevelGridの行単位）
        [SerializeField]
        [Tooltip("表示位置からのY座標")]
        private float offsetY;

        private Vector2 offset;

        public ScMessageWindow() { }

        public ScMessageWindow(string inType, string inPosType = "bottom", float offsetX = 0f, float offsetY = 0f)
        {
            windowType = inType;
            // An empty position type becomes "bottom"; a null one is kept as it is.
            windowPositionType = (inPosType == "") ? "bottom" : inPosType;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            // Here offsetY is negated, so positive values move the window down;
            // InitializeConstructor below negates it the same way.
            offset = new Vector2(this.offsetX, -this.offsetY);
        }

        public override void InitializeConstructor()
        {
            // Rebuilds offset from the serialized offsetX and offsetY, because the parameterless
            // constructor leaves it at zero; a serialized offsetY of 2 gives offset (offsetX, −2).
            offset = new Vector2(offsetX, -offsetY);
        }

        public override void OnStart(ScenarioMainModel model)
        {
            // メッセージウィンドウのデザインを変更
            RectTransform rect = model.ScenarioCanvas.transform as RectTransform;
            // The size is read from ScenarioCanvas each time the command starts, so the window
            // position follows the current canvas size.
            Vector2 canvasSize = new Vector2(rect.rect.width, rect.rect.height);
            model.ScenarioMainMessageWindowPanel.OnChangeWindowFrame(windowType);
            model.ScenarioMainMessageWindowPanel.SetWindowPosition(windowPositionType, canvasSize, offset);
            ToNextState();
        }
    }
}
