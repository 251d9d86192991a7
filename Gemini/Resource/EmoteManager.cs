/*
 * Hands out `EmotePlayer` instances from a serialized `EmotePlayerSet` and resets their timelines,
 * color, rotation and alignment. On the initializing path they are also scaled to
 * `PlayerDefaultScale`. `DestroyEmotePlayer` destroys a player's GameObject. `OnEmoteGoHome`
 * exposes a UniRx subject to subscribers.
 */
using System;
using UnityEngine;
using GeServerAgent.Utility;
using Gemini.Config;

namespace Gemini.Resource
{
    [Prefab("EmoteManager", true)]
    public class EmoteManager : ManagerBase<EmoteManager>
    {
        [UnityEngine.SerializeField]
        EmotePlayerSet emotePlayerSet;

        protected override AssetBundleLoaderCore MyAssetBundleLoader
        {
            get
            {
                return SingletonMonoBehaviour<AssetBundleLoader>.Instance.LoaderForAnimation;
            }
        }

        private int instanceMax = 3;
        private ObjectCache<int, EmotePlayer> playerCache = new ObjectCache<int, EmotePlayer>(0);

        /// <summary>
        /// Exposed only as `IObservable`, so subscribers can listen but cannot push values into the
        /// subject.
        /// </summary>
        public IObservable<UniRx.Unit> OnEmoteGoHome { get { return emoteGoHome; } }
        private UniRx.Subject<UniRx.Unit> emoteGoHome = new UniRx.Subject<UniRx.Unit>();

        public static readonly Vector3 PlayerDefaultScale = new Vector3(6.4f, 6.4f, 6.4f);

        private EmoteDeviceManager _deviceManager = new EmoteDeviceManager();

        /// <summary>
        /// Checks both the component and its GameObject, so already-destroyed players are skipped.
        /// Unity performs the destroy at the end of the frame.
        /// </summary>
        public void DestroyEmotePlayer(EmotePlayer emote)
        {
            if (emote != null && emote.gameObject != null)
            {
                UnityEngine.Object.Destroy(emote.gameObject);
            }
        }

        public EmotePlayer GetEmotePlayer(int num = 0, bool isInitialize = true)
        {
            // Out-of-range indexes are wrapped into 0..instanceMax-1: -2 becomes 0, and 5 with a
            // max of 3 becomes 2.
            if (num < 0 || instanceMax <= num)
            {
                num = num < 0 ? 0 : num % instanceMax;
            }

            EmotePlayer player = emotePlayerSet.GetEmotePlayer();

            // Clears every timeline slot, sets the color to white, zeroes the local rotation and
            // centers the alignment.
            Action onInitializeParam = () => {
                player.mainTimelineLabel = "";
                player.diffTimelineSlot1 = "";
                player.diffTimelineSlot2 = "";
                player.diffTimelineSlot3 = "";
                player.diffTimelineSlot4 = "";
                player.mainColor = Color.white;
                player.transform.localRotation = Quaternion.Euler(0, 0, 0);
                player.transformAlignment = EmotePlayer.TransformAlignment.CENTER;
            };

            // This path resets the parameters but leaves the local scale as it was.
            if (!isInitialize)
            {
                onInitializeParam();
                return player;
            }

            InitializedEmotePlayerManager(() => {
                onInitializeParam();
            });
            // The scale is set after the reset, so only players fetched with `isInitialize` true
            // get the 6.4 scale.
            player.transform.localScale = PlayerDefaultScale;

            return player;
        }

        private void InitializedEmotePlayerManager(Action act)
        {
            if (act != null)
                act();
        }
    }
}
