/*
 * Turns textures from encrypted asset bundles or downloaded URIs into center-pivoted sprites and
 * caches them in one capacity-bounded cache per `TextureType`. Direct loads go through a private
 * `LoadSprite` that checks the cache, calls a loader delegate and hands the texture to
 * `CacheSprite`. Lazy loads are queued on a `LazyWorker`, which `Bind` must create first, and
 * assigned to a UI `Image` when done. Bulk loads gather requests in three parallel public lists.
 * `BulkLoadSprites` then starts one coroutine per entry and clears the lists when all have
 * reported back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Linq;
using System;
using GeServerAgent.Utility;
using System.Threading.Tasks;
using Gemini.Config;

using Debug = GeServerAgent.Utility.GeLogger;

namespace Gemini.Resource {

    [Prefab("ImageManager", true)]
    public class ImageManager : ManagerBase<ImageManager>
    {
        /// <summary>
        /// Null until `Bind` runs; calling `LazyLoadSprite` before that throws a
        /// `NullReferenceException`.
        /// </summary>
        private LazyWorker<LazyLoadRequest> _lazyWorker;

        /// <summary>
        /// Milliseconds spent on lazy loads since the last pause; the worker resets it after it
        /// pauses.
        /// </summary>
        private long _totalLoadTimeForCoolDown = 0;

        protected override AssetBundleLoaderCore MyAssetBundleLoader
        {
            get { return AssetBundleLoader.Instance.LoaderForEncryptedDefault; }
        }

        /// <summary>
        /// Common, QuestBanner and BattleMapEventBalloon have no entry here, so passing them to any
        /// method that indexes this map throws `KeyNotFoundException`.
        /// </summary>
        private Dictionary<TextureType, ObjectCache<string, Sprite>> _cacheMap = new Dictionary<TextureType, ObjectCache<string, Sprite>>()
        {
            {TextureType.Background, new ObjectCache<string, Sprite>(BackgroundImageConfig.TextureCacheCapacity)},
            {TextureType.UnitFace, new ObjectCache<string, Sprite>(UnitImageConfig.FaceTextureCacheCapacity)},
            {TextureType.UnitStand, new ObjectCache<string, Sprite>(UnitImageConfig.StandTextureCacheCapacity)},
            {TextureType.AccessoryStand, new ObjectCache<string, Sprite>(AccessoryImageConfig.StandTextureCacheCapacity)},
            {TextureType.GuardianFace, new ObjectCache<string, Sprite>(GuardianImageConfig.FaceTextureCacheCapacity)},
            {TextureType.GuardianStand, new ObjectCache<string, Sprite>(GuardianImageConfig.StandTextureCacheCapacity)},
            {TextureType.GuardianStandTrim, new ObjectCache<string, Sprite>(GuardianImageConfig.StandTrimTextureCacheCapacity)},
            {TextureType.MonsterStand, new ObjectCache<string, Sprite>(MonsterImageConfig.StandTextureCacheCapacity)},
            {TextureType.MonsterFace, new ObjectCache<string, Sprite>(MonsterImageConfig.FaceTextureCacheCapacity)},
            {TextureType.SkillMedal, new ObjectCache<string, Sprite>(BattleMedalImageConfig.SkillMedalTextureCacheCapacity)},
            {TextureType.BurstMedal, new ObjectCache<string, Sprite>(BattleMedalImageConfig.BurstMedalTextureCacheCapacity)},
            {TextureType.Food, new ObjectCache<string, Sprite>(FoodImageConfig.FoodTextureCacheCapacity)},
            {TextureType.LoginPopup, new ObjectCache<string, Sprite>(LoginPopupImageConfig.TextureCacheCapacity)},
            {TextureType.Facility, new ObjectCache<string, Sprite>(FacilityImageConfig.TextureCacheCapacity)},
            {TextureType.QuestMapIcon, new ObjectCache<string, Sprite>(QuestMapImageConfig.TextureCacheCapacity)},
            {TextureType.FacilityIcon, new ObjectCache<string, Sprite>(FacilityIconImageConfig.TextureCacheCapacity)},
            {TextureType.UnitR18Face, new ObjectCache<string, Sprite>(UnitImageR18Config.FaceTextureCacheCapacity)},
            {TextureType.UnitR18Stand, new ObjectCache<string, Sprite>(UnitImageR18Config.StandTextureCacheCapacity)},
            {TextureType.UnitR18Background, new ObjectCache<string, Sprite>(UnitImageR18Config.BackgroundTextureCacheCapacity)},
            {TextureType.Banner, new ObjectCache<string, Sprite>(BannerImageConfig.BannerTextureCacheCapacity)},
            {TextureType.ExtraStand, new ObjectCache<string, Sprite>(ExtraStandImageConfig.ExtraTextureCacheCapacity)},
            {TextureType.BattleMap, new ObjectCache<string, Sprite>(BattleMapResourceConfig.ImageResourceCacheCapacity)},
            {TextureType.ExtraFace, new ObjectCache<string, Sprite>(ExtraFaceImageConfig.ExtraTextureCacheCapacity)},
            {TextureType.LoginBonusTitle, new ObjectCache<string, Sprite>(LoginBonusImageConfig.TextureCacheCapacity)},
            {TextureType.TutorialPopup, new ObjectCache<string, Sprite>(TutorialPopupConfig.TextureCacheCapacity)},
            {TextureType.ShopItem, new ObjectCache<string, Sprite>(ShopItemImageConfig.TextureCacheCapacity)},
            {TextureType.ExpansionItem, new ObjectCache<string, Sprite>(ExpansionItemImageConfig.TextureCacheCapacity)},
            {TextureType.Reward, new ObjectCache<string, Sprite>(RewardImageConfig.TextureCacheCapacity)},
            {TextureType.Emotion, new ObjectCache<string, Sprite>(EmotionImageConfig.EmotionTextureCacheCapacity)},
            {TextureType.UnitAdvFace, new ObjectCache<string, Sprite>(UnitAdvFaceImageConfig.TextureCacheCapacity)},
            {TextureType.ExtraAdvFace, new ObjectCache<string, Sprite>(ExtraAdvFaceImageConfig.TextureCacheCapacity)},
            {TextureType.GachaButton, new ObjectCache<string, Sprite>(GachaButtonImageConfig.TextureCacheCapacity)},
            {TextureType.HomeEventIcon, new ObjectCache<string, Sprite>(HomeEventIconImageConfig.TextureCacheCapacity)},
            {TextureType.DayOfWeekQuestImage, new ObjectCache<string, Sprite>(DayOfWeekQuestImageConfig.TextureCacheCapacity)},
            {TextureType.ExtraIcon, new ObjectCache<string, Sprite>(ExtraIconImageConfig.ExtraTextureCacheCapacity)}

        };

        private System.Diagnostics.Stopwatch _stopwatch = new System.Diagnostics.Stopwatch();

        public void Bind()
        {
            _lazyWorker = new LazyWorker<LazyLoadRequest>(this);
            _lazyWorker.Bind(async (request) => {
                var sw = new System.Diagnostics.Stopwatch();
                sw.Restart();
                // Lazy loads always request caching, whatever the caller of `LazyLoadSprite`
                // wants.
                var sprite = await LoadSprite(request.AssetBundleName, request.AssetName, true, request.TextureType);
                sw.Stop();
                
                // Load time adds up across requests. For example, loads of 40 ms and then 70 ms
                // reach 110 ms, and the second one triggers the pause below.
                _totalLoadTimeForCoolDown += sw.ElapsedMilliseconds;

                if (null != sprite)
                {
                    // With no target image, the sprite is still loaded and cached, but the
                    // callback is not invoked.
                    if (null != request.Image)
                    {
                        request.Image.sprite = sprite;
                        request.Callback?.Invoke(request.Image);
                    }    

                    // The pause happens only after a non-null sprite. Time from failed loads keeps
                    // adding up until some load succeeds.
                    if (100L <= _totalLoadTimeForCoolDown)
                    {
                        await TaskUtil.Delay(100);
                        _totalLoadTimeForCoolDown = 0;
                    }
                }
            });
        }

        private class LazyLoadRequest {
            public string AssetBundleName { get; set; }
            public string AssetName { get; set; }
            public Image  Image { get; set; }
            public TextureType TextureType { get; set; }
            public Action<Image> Callback { get; set; }
        }

        /// <summary>
        /// Only queues the request; the image gets its sprite later, on the worker, and the
        /// callback receives that same image.
        /// </summary>
        public void LazyLoadSprite(Image image, string assetBundleName, string assetName, TextureType textureType, Action<Image> callback = null)
        {
            var lazyLoadRequest = new LazyLoadRequest()
            {
                Image = image,
                AssetBundleName = assetBundleName,
                AssetName = assetName,
                TextureType = textureType,
                Callback = callback,
            };

            _lazyWorker.Request(lazyLoadRequest);
        }


        /// <summary>
        /// Each texture in the bundle becomes a sprite covering the whole texture, keyed by the
        /// same name as in the loaded dictionary. Nothing is cached, and a null load yields an
        /// empty dictionary.
        /// </summary>
        public async Task<Dictionary<string, Sprite>> LoadSpritesWithoutCache(string assetBundleName)
        {
            var sprites = await LoadFromAssetBundles<Texture2D>(assetBundleName, true);

            var spritesResult = new Dictionary<string, Sprite>();

            if (sprites == null)
            {
                return spritesResult;
            }

            foreach (var kv in sprites)
            {
                spritesResult.Add(kv.Key, GetSpriteByTexture(kv.Value, new Rect(0, 0, kv.Value.width, kv.Value.height)));
            }

            return spritesResult;
        }

        /// <summary>
        /// The cache key is the asset name alone, so the same asset name in two bundles under one
        /// `TextureType` shares an entry.
        /// </summary>
        public async Task<Sprite> LoadSprite(string assetBundleName, string assetName, bool enableCache, TextureType textureType)
        {
            Func<Task<Texture2D>> loader = async () => {
                return await LoadFromAssetBundle<Texture2D>(assetBundleName, assetName, true);
            };
            return await LoadSprite(assetName, loader, enableCache, textureType);
        }

        /// <summary>
        /// The URI itself is the cache key, and the texture comes from `TextureDownloader` instead
        /// of a bundle.
        /// </summary>
        public async Task<Sprite> LoadSprite(string uri, bool enableCache, TextureType textureType)
        {
            Func<Task<Texture2D>> loader = async () => {
                var dl = new TextureDownloader(uri);
                return await dl.DownloadAsync();
            };
            return await LoadSprite(uri, loader, enableCache, textureType);
        }

        private async Task<Sprite> LoadSprite(string key, Func<Task<Texture2D>> loader, bool enableCache, TextureType textureType)
        {
            var cache = _cacheMap[textureType];

            Sprite sprite = null;
            // A null entry counts as a miss, so the loader runs again for it.
            if (cache.TryGetValue(key, out sprite) && sprite != null)
            {
                return sprite;
            }

            var texture = await loader();
            // A null texture still goes through `CacheSprite`. When caching, a 1x1 placeholder is
            // stored and returned; otherwise the result is null.
            sprite = CacheSprite(texture, key, enableCache, textureType);

            texture = null;

            return sprite;
        }

        /// <summary>
        /// The callback runs on both the cache-hit and the load path, which is what
        /// `BulkLoadSprites` counts on.
        /// </summary>
        public IEnumerator LoadSpriteCoroutine(string assetBundleName, string assetName, bool enableCache, TextureType textureType, Action callback = null)
        {
            var cache = _cacheMap[textureType];

            Sprite sprite = null;
            if (cache.TryGetValue(assetName, out sprite) && sprite != null)
            {
                callback?.Invoke();
                yield break;
            }

            yield return LoadFromAssetBundleOnFrame<Texture2D>(assetBundleName, assetName, false);
            var ab = MyAssetBundleLoader.Find(assetBundleName);
            // A new 1x1 texture is the fallback when the bundle cannot be found. That fallback is
            // non-null, so it becomes a plain 1x1 sprite rather than the "empty" placeholder.
            var texture = new Texture2D(1,1);
            if(MyAssetBundleLoader.Find(assetBundleName) != null)
            {
                // If the bundle exists but lacks the asset, this can yield null, which
                // `CacheSprite` turns into the placeholder when caching.
                texture = ab.LoadAsset<Texture2D>(assetName);
            }
            CacheSprite(texture, assetName, enableCache, textureType);

            // Unloads the bundle with `false`, after the sprite has been built, so the texture
            // already taken from it is not unloaded with it.
            MyAssetBundleLoader.UnloadAll(assetBundleName, false);
            texture = null;
            callback?.Invoke();
        }

        /// <summary>
        /// Every sprite is created with a full-texture rect and a center pivot.
        /// </summary>
        public Sprite CacheSprite(Texture2D texture, string assetName, bool enableCache, TextureType textureType)
        {
            Sprite sprite = null;

            if (null == texture)
            {
                Debug.Warning("texture[" + assetName + "] is null");
                // Caching a placeholder named "empty" makes later lookups hit the cache instead of
                // retrying the missing texture.
                if (enableCache)
                {
                    Rect rect = new Rect(0, 0, 1, 1);
                    sprite = GetSpriteByTexture(new Texture2D(1, 1), rect);
                    sprite.name = "empty";
                    _cacheMap[textureType].Add(assetName, sprite);
                }
            }
            else
            {
                var rect = new Rect(0,0,texture.width,texture.height);
                sprite = GetSpriteByTexture(texture, rect);
                if (enableCache)
                {
                    _cacheMap[textureType].Add(assetName, sprite);
                }
            }
            return sprite;
        }

        private Sprite GetSpriteByTexture(Texture2D texture, Rect imageRect)
        {
            return Sprite.Create(texture, imageRect, new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Only reads the cache and never loads; the result may be the "empty" placeholder.
        /// </summary>
        public Sprite GetSprite(string assetName, TextureType textureType)
        {
            var cache = _cacheMap[textureType];

            Sprite sprite = null;
            if (cache.TryGetValue(assetName, out sprite))
                return sprite;
            return null;
        }

        /// <summary>
        /// `assetBundleNames`, `assetNames` and `textureTypes` are parallel lists: entry i in each
        /// describes one pending bulk-load request.
        /// </summary>
        public List<string> assetBundleNames = new List<string>();
        public List<string> assetNames = new List<string>();
        public List<TextureType> textureTypes = new List<TextureType>();

        public void AddLoadRequestSprites(string assetBundleName, string assetName, TextureType textureType)
        {
            // An entry is skipped when all three values match at the same index. Only indexes
            // present in all three lists are compared.
            if (Enumerable.Range(0, Math.Min(assetBundleNames.Count, Math.Min(assetNames.Count, textureTypes.Count)))
                .Any(i => assetBundleNames[i] == assetBundleName && assetNames[i] == assetName && textureTypes[i] == textureType))
            {
                return;
            }

            assetBundleNames.Add(assetBundleName);
            assetNames.Add(assetName);
            textureTypes.Add(textureType);
        }

        /// <summary>
        /// `BulkLoadSprites` waits one frame after every 4 coroutines it starts.
        /// </summary>
        private const int MaxLumpConnects = 4;
        public IEnumerator BulkLoadSprites(bool enableChache)
        {
            int finishCount = 0;
            int connectCount = 0;

            for (int i = 0; i < assetBundleNames.Count && i < assetNames.Count; i++)
            {
                // The completion callback counts finished loads against `connectCount` in the wait
                // loop below.
                StartCoroutine(LoadSpriteCoroutine(assetBundleNames[i], assetNames[i], enableChache, textureTypes[i], () => {
                    finishCount++;
                }));
                connectCount++;

                // With 10 requests, frames are yielded after the 4th and the 8th start, and the
                // last two start without a yield.
                if (connectCount % MaxLumpConnects == 0 && connectCount > 0)
                {
                    yield return null;
                }
            }

            // Blocks until every started coroutine has invoked its callback. Loads that never call
            // back keep this coroutine waiting.
            while (finishCount < connectCount)
            {
                yield return null;
            }

            // Cleared only after all started loads finish, so the request lists can be filled
            // again for the next batch.
            assetBundleNames.Clear();
            assetNames.Clear();
            textureTypes.Clear();
        }

        public enum TextureType
        {
            Common,
            Background,
            UnitFace,
            UnitStand,
            AccessoryStand,
            GuardianFace,
            GuardianStand,
            GuardianStandTrim,
            MonsterStand,
            SkillMedal,
            BurstMedal,
            Food,
            LoginPopup,
            Facility,
            QuestMapIcon,
            QuestBanner,
            FacilityIcon,
            UnitR18Face,
            UnitR18Stand,
            UnitR18Background,
            Banner,
            ExtraStand,
            BattleMap,
            ExtraFace,
            LoginBonusTitle,
            MonsterFace,
            TutorialPopup,
            ShopItem,
            ExpansionItem,
            Reward,
            Emotion,
            UnitAdvFace,
            ExtraAdvFace,
            BattleMapEventBalloon,
            GachaButton,
            HomeEventIcon,
            DayOfWeekQuestImage,
            ExtraIcon
        }
    }
}
