// Stand-in for Unity's UI package (UnityEngine.UI): plain behaviour, state is kept, nothing is drawn.
namespace UnityEngine
{
    [System.Flags]
    public enum DrivenTransformProperties
    {
        None = 0,
        AnchoredPositionX = 1 << 1,
        AnchoredPositionY = 1 << 2,
        AnchorMinX = 1 << 4,
        AnchorMinY = 1 << 5,
        AnchorMaxX = 1 << 6,
        AnchorMaxY = 1 << 7,
        SizeDeltaX = 1 << 8,
        SizeDeltaY = 1 << 9,
        AnchoredPosition = AnchoredPositionX | AnchoredPositionY,
        AnchorMin = AnchorMinX | AnchorMinY,
        AnchorMax = AnchorMaxX | AnchorMaxY,
        Anchors = AnchorMin | AnchorMax,
        SizeDelta = SizeDeltaX | SizeDeltaY
    }

    /// <summary>In Unity it locks the rect properties a layout component drives in the editor; there is
    /// no editor here, so nothing is kept.</summary>
    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties)
        {
        }

        public void Clear()
        {
        }
    }
}
