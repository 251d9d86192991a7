// Stand-in for Unity's UI package (UnityEngine.UI): plain behaviour, state is kept, nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Base of the controls: keeps interactable, the transition settings and the pointer state,
    /// and passes each state change to DoStateTransition.</summary>
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled
        }

        [SerializeField]
        private Transition m_Transition = Transition.ColorTint;

        [SerializeField]
        private ColorBlock m_Colors = ColorBlock.defaultColorBlock;

        [SerializeField]
        private SpriteState m_SpriteState;

        [SerializeField]
        private bool m_Interactable = true;

        [SerializeField]
        private Graphic m_TargetGraphic;

        private bool m_IsPointerInside;
        private bool m_IsPointerDown;

        public Transition transition
        {
            get { return m_Transition; }
            set { m_Transition = value; OnSetProperty(); }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set { m_Colors = value; OnSetProperty(); }
        }

        public SpriteState spriteState
        {
            get { return m_SpriteState; }
            set { m_SpriteState = value; OnSetProperty(); }
        }

        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
            set { m_TargetGraphic = value; OnSetProperty(); }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                OnSetProperty();
            }
        }

        public Image image
        {
            get { return m_TargetGraphic as Image; }
            set { m_TargetGraphic = value; }
        }

        /// <summary>Interactable, and no CanvasGroup above it turns interaction off.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            // The walk always reaches the root, unlike Unity, which stops at a CanvasGroup whose
            // ignoreParentGroups is set.
            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable) return false;
            }
            return true;
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                // Selected is never returned, so the default tint is used instead of
                // selectedColor, unlike Unity, which gives Selected to the EventSystem's selected
                // object.
                if (!IsInteractable()) return SelectionState.Disabled;
                if (m_IsPointerDown) return SelectionState.Pressed;
                if (m_IsPointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (!gameObject.activeInHierarchy) return;
            // Only ColorTint does anything here, unlike Unity, where SpriteSwap swaps the image's
            // sprite and Animation sets animator triggers.
            switch (m_Transition)
            {
                case Transition.ColorTint:
                    if (m_TargetGraphic == null) return;
                    Color tint;
                    switch (state)
                    {
                        case SelectionState.Highlighted: tint = m_Colors.highlightedColor; break;
                        case SelectionState.Pressed: tint = m_Colors.pressedColor; break;
                        case SelectionState.Disabled: tint = m_Colors.disabledColor; break;
                        default: tint = m_Colors.normalColor; break;
                    }
                    m_TargetGraphic.CrossFadeColor(tint * m_Colors.colorMultiplier, instant ? 0f : m_Colors.fadeDuration, true, true);
                    break;
            }
        }

        private void OnSetProperty()
        {
            DoStateTransition(currentSelectionState, true);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            // Nothing gets selected, unlike Unity, where a press also makes this the EventSystem's
            // selected object when it is interactable.
            m_IsPointerDown = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_IsPointerDown = false;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            m_IsPointerInside = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            m_IsPointerInside = false;
            DoStateTransition(currentSelectionState, false);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            m_IsPointerDown = false;
            m_IsPointerInside = false;
            base.OnDisable();
        }
    }
}
