/*
 * A scene icon in the customize palette that carries a fixed scene type set in the inspector and
 * exposes its drag component; its select hooks do nothing.
 */
using GeServerAgent.Model.Entity.Define;
using UnityEngine;

namespace Gemini
{
    public class HomeMenuCustomizeIcon : IconBase
    {
        [SerializeField] private DraggableBasic _dragable;
        [SerializeField] private UiSceneType _sceneType;
        public DraggableBasic DragComponent => _dragable;
        public UiSceneType SceneType => _sceneType;

        protected override void OnSelect()
        {
        }

        protected override void OnUnselect()
        {
        }
    }
}
