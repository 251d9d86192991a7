/*
 * Binds to the scene model and waits for the scene loader to report that the DearEvent scene has
 * finished loading; it then calls Initialize with the office page model. It also maps office tab
 * types to the view layer flag each tab opens. Serialized fields hold tab labels and hover and
 * exit animation settings for the inspector.
 */
using System;
using UniRx;
using UnityEngine;

namespace Gemini.Office
{
    public class DearEventTabSceneBinder : DefaultBinder
    {
        [SerializeField]
        private string[] tabList = new string[6];
        [SerializeField]
        private Vector2 hoverAnimTo = new Vector2(140, 63);
        [SerializeField]
        private Vector2 exitAnimTo = new Vector2(110, 63);
        [SerializeField]
        private bool isLeftAnim = true;
        [SerializeField]
        private float spacing = 2f;

        public override void Bind(SceneModel model)
        {
            var pageModel = model.FindModel<OfficePageModel>();

            // The filter drops load completions for other scene flags, and the subscription is
            // disposed with this binder's Disposables.
            model.Loader.OnLoadCompleted
                .Where(f => f == SceneFlag.DearEvent)
                .Subscribe(_ => Initialize(pageModel))
                .AddTo(Disposables);
        }

        private void Initialize(OfficePageModel pageModel)
        {
        }

        /// <summary>
        /// Pairs each tab with the same layer that OfficePageTabMenuModel gives it; any tab type
        /// not listed returns null.
        /// </summary>
        private ViewLayerFlagName? GetSceneName(OfficeTabType tabType)
        {
            switch (tabType)
            {
                case OfficeTabType.Dear:
                    return ViewLayerFlagName.DearEventMain;
                case OfficeTabType.Reference:
                    return ViewLayerFlagName.PictureBookMain;
                case OfficeTabType.Friend:
                    return ViewLayerFlagName.FriendMain;
                case OfficeTabType.Scenario:
                    return ViewLayerFlagName.AlbumMain;
                case OfficeTabType.Item:
                    return ViewLayerFlagName.ItemMain;
                default:
                    return null;
            }
        }
    }
}
