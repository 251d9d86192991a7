/*
 * Holds the scene's main, UI background, UI, scenario UI and shooting cameras. It resets the main
 * and shooting cameras to the same orthographic pose, and converts positions between main-camera
 * world space and UI-camera space by passing through screen coordinates.
 */
namespace Gemini
{
    using UnityEngine;

    public class SceneCameraModel : MonoBehaviour
    {
        [SerializeField]
        private Camera mainCamera;
        public Camera Main => this.mainCamera;

        [SerializeField]
        private Camera uiBackgroundCamera;
        public Camera UiBackground => this.uiBackgroundCamera;

        [SerializeField]
        private Camera uiCamera;
        public Camera Ui => this.uiCamera;

        // とばしシナリオのために新しく追加
        [SerializeField]
        private Camera scenarioUiCamera;
        public Camera ScenarioUiCamera => this.scenarioUiCamera;

        /// <summary>
        /// 視野範囲省略時のデフォルトサイズ
        /// 常に外周が見えない様に縦横比から推測
        /// </summary>
        private float DefaultOrghographicSize => 8.888889f / UnityEngine.Camera.main.aspect;

        /// <summary>
        /// Places both cameras at (0, 0, -50) with no rotation in orthographic mode. Without a
        /// size, each gets 8.888889 divided by Camera.main's aspect, so a 16:9 view (aspect about
        /// 1.778) gets 5, and a narrower view gets a larger size.
        /// </summary>
        public void Reset(float? size = null)
        {
            this.mainCamera.orthographic = true;
            this.mainCamera.transform.position = new Vector3(0f, 0f, -50f);
            this.mainCamera.transform.rotation = Quaternion.identity;
            this.mainCamera.orthographicSize = size == null || !size.HasValue ? this.DefaultOrghographicSize : size.Value;

            this.shootingCamera.orthographic = true;
            this.shootingCamera.transform.position = new Vector3(0f, 0f, -50f);
            this.shootingCamera.transform.rotation = Quaternion.identity;
            this.shootingCamera.orthographicSize = size == null || !size.HasValue ? this.DefaultOrghographicSize : size.Value;
        }

        [SerializeField]
        private Camera shootingCamera;
        public Camera Shooting => this.shootingCamera;

        /// <summary>
        /// Projects a world point to the screen with the main camera, then back into world space
        /// with the UI camera, so UI placed there overlays the point. UiWorldToWorld runs the same
        /// two steps in reverse.
        /// </summary>
        public Vector3 WorldToUiWorld(Vector3 worldPosition)
        {
            return this.uiCamera.ScreenToWorldPoint(this.mainCamera.WorldToScreenPoint(worldPosition));
        }

        public Vector3 UiWorldToWorld(Vector3 uiWorldPosition)
        {
            return this.mainCamera.ScreenToWorldPoint(this.uiCamera.WorldToScreenPoint(uiWorldPosition));
        }

        /// <summary>
        /// Returns the point in the parent rectangle's local space, reading the screen point
        /// through the UI camera.
        /// </summary>
        public Vector2 WorldToUiLocal(Vector3 worldPosition, RectTransform parent)
        {
            Vector2 result;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, this.mainCamera.WorldToScreenPoint(worldPosition), this.uiCamera, out result);
            return result;
        }
    }
}
