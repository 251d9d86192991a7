/*
 * Gathers the game's sprite atlases behind SpriteAtlasSetting fields. Each property asks its
 * setting for the cached atlas on every read instead of storing the atlas here. Initialize loads a
 * fixed list of these settings plus the UI atlas array one after another, while LoadGachaButton
 * loads the gacha button atlas separately and only on demand. GetUISprite searches the UI atlases
 * in order for a sprite by name, and MakeAbilityIcon builds an Image object from the ability atlas
 * under a given parent.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Gemini.Resource.Cache
{
    /// <summary>
    /// sprite atlas cache
    /// </summary>
    [Prefab(nameof(SpriteAtlasCache), true)]
    public class SpriteAtlasCache : SingletonMonoBehaviour<SpriteAtlasCache>
    {
        /// <summary>
        /// None of the atlas properties below caches a value of its own. Each read calls
        /// GetCachedSpriteAtlas on its setting, and LoadGachaButton treats a null result as meaning
        /// the setting still has to be loaded.
        /// </summary>
        [SerializeField]
        private SpriteAtlasSetting commonComponentAtlasSetting = default;

        /// <summary>
        /// デフォルトのアトラス
        /// </summary>
        public SpriteAtlas CommonComponentAtlas => commonComponentAtlasSetting.GetCachedSpriteAtlas();

        [SerializeField]
        private SpriteAtlasSetting iconAtlasSetting;

        [SerializeField]
        private SpriteAtlasSetting skillMedalAtlasSetting = default;

        /// <summary>
        /// スキルメダルのアトラス
        /// </summary>
        public SpriteAtlas SkillMedalAtlas => skillMedalAtlasSetting.GetCachedSpriteAtlas();

        [SerializeField]
        private SpriteAtlasSetting unitIconAtlasSetting = default;

        /// <summary>
        /// The _00 and _01 settings are atlases distinct from unitIconAtlasSetting, each exposed
        /// through its own property.
        /// </summary>
        [SerializeField]
        private SpriteAtlasSetting unitIconAtlasSetting_00 = default;
        
        [SerializeField]
        private SpriteAtlasSetting unitIconAtlasSetting_01 = default;

        /// <summary>
        /// ユニットアイコンのアトラス
        /// </summary>
        public SpriteAtlas UnitIconAtlas => unitIconAtlasSetting.GetCachedSpriteAtlas();
        
        /// <summary>
        /// 管狐アイコンのアトラス
        /// </summary>
        public SpriteAtlas UnitIconAtlas00 => unitIconAtlasSetting_00.GetCachedSpriteAtlas();
        
        /// <summary>
        /// ちび付喪神アイコンのアトラス
        /// </summary>
        public SpriteAtlas UnitIconAtlas01 => unitIconAtlasSetting_01.GetCachedSpriteAtlas();

        [SerializeField]
        private SpriteAtlasSetting guardianIconAtlasSetting = default;

        /// <summary>
        /// 守護狛犬のアトラス
        /// </summary>
        public SpriteAtlas GuardianIconAtlas => guardianIconAtlasSetting.GetCachedSpriteAtlas();

        [SerializeField]
        private SpriteAtlasSetting accessoryIconAtlasSetting = default;

        [SerializeField]
        private SpriteAtlasSetting abilityIconAtlasSetting = default;

        /// <summary>
        /// 護符アイコンのアトラス
        /// </summary>
        public SpriteAtlas AccessoryIconAtlas => accessoryIconAtlasSetting.GetCachedSpriteAtlas();

        /// <summary>
        /// 能力アイコンのアトラス
        /// </summary>
        public SpriteAtlas AbilityIconAtlas => abilityIconAtlasSetting.GetCachedSpriteAtlas();

        /// <summary>
        /// アビリティアイコンを作る
        /// </summary>
        /// <param name="iconResourceId">アイコン ID</param>
        /// <param name="parent">親</param>
        public GameObject MakeAbilityIcon(string iconResourceId, RectTransform parent)
        {
            // The nested initializer assigns parent before localScale. Setting Transform.parent
            // keeps the world transform, which can alter the local scale, so localScale is forced
            // back to one afterwards and the icon ends up at the parent's scale.
            var instance = new GameObject
            {
                transform =
                {
                    parent = parent, localScale = Vector3.one
                }
            };

            // Image is a UI Graphic, so AddComponent also adds the components it requires,
            // including a RectTransform in place of the plain Transform.
            var image = instance.AddComponent<Image>();
            // If the ability atlas has no sprite with this id, GetSprite yields null. The Image is
            // then left without a sprite, and the object is still returned.
            image.sprite = this.AbilityIconAtlas.GetSprite(iconResourceId);

            return instance;
        }

        [SerializeField]
        private SpriteAtlasSetting itemIconAtlasSetting = default;

        /// <summary>
        /// アイテムアイコンのアトラス
        /// </summary>
        public SpriteAtlas ItemIconAtlas => itemIconAtlasSetting.GetCachedSpriteAtlas();

        [SerializeField]
        private SpriteAtlasSetting enhanceIconAtlasSetting = default;

        /// <summary>
        /// 強化アイコンのアトラス
        /// </summary>
        public SpriteAtlas EnhanceIconAtlas => enhanceIconAtlasSetting.GetCachedSpriteAtlas();

        [SerializeField]
        private SpriteAtlasSetting statusRaisingIconAtlasSetting = default;

        /// <summary>
        /// バディ強化のアイコンのアトラス
        /// </summary>
        public SpriteAtlas StatusRaisingIconAtlas => statusRaisingIconAtlasSetting.GetCachedSpriteAtlas();

        [SerializeField]
        private SpriteAtlasSetting menuAtlasSetting = default;

        /// <summary>
        /// メニューのアトラス
        /// </summary>
        public SpriteAtlas MenuAtlas => menuAtlasSetting.GetCachedSpriteAtlas();

        [SerializeField]
        private SpriteAtlasSetting gachaSceneAtlasSetting = default;

        /// <summary>
        /// ガチャシーンのアトラス
        /// </summary>
        public SpriteAtlas GachaSceneAtlas => gachaSceneAtlasSetting.GetCachedSpriteAtlas();

        /// <summary>
        /// UI用のアトラス. どれか一つでも参照することで使える.
        /// </summary>
        [SerializeField]
        private SpriteAtlasSetting[] uiAtlasSettings = new SpriteAtlasSetting[] { };

        /// <summary>
        /// UI用のアトラスから名前を元に Sprite を取得する
        /// </summary>
        public Sprite GetUISprite(string name)
        {
            // Searches in array order and stops at the first hit. If atlases A and B both hold a
            // sprite named "Btn", it comes from whichever one is listed first. A name found in no
            // atlas, or an empty array, gives null.
            foreach (var setting in uiAtlasSettings)
            {
                var sprite = setting.GetCachedSpriteAtlas().GetSprite(name);
                if (sprite != null)
                {
                    return sprite;
                }
            }

            return null;
        }

        [SerializeField]
        private SpriteAtlasSetting questMapIconAtlasSetting = default;

        /// <summary>
        /// クエストマップアイコンのアトラス
        /// </summary>
        public SpriteAtlas QuestMapIconAtlas => questMapIconAtlasSetting.GetCachedSpriteAtlas();

        [SerializeField]
        private SpriteAtlasSetting notificationIconAtlasSetting = default;

        [SerializeField]
        private SpriteAtlasSetting seafoodIconAtlasSetting;

        /// <summary>
        /// 通知アイコンのアトラス
        /// </summary>
        public SpriteAtlas NotificationIconAtlas => notificationIconAtlasSetting.GetCachedSpriteAtlas();

        /// <summary>
        /// 魚介アイコンのアトラス
        /// </summary>
        public SpriteAtlas SeafoodIconAtlas => seafoodIconAtlasSetting.GetCachedSpriteAtlas();

        [SerializeField]
        private SpriteAtlasSetting fishingBaitIconAtlasSetting;

        /// <summary>
        /// 釣り餌アイコンのアトラス
        /// </summary>
        public SpriteAtlas FishingBaitIconAtlas => fishingBaitIconAtlasSetting.GetCachedSpriteAtlas();

        [SerializeField]
        private SpriteAtlasSetting foodIconAtlasSetting;

        /// <summary>
        /// 食材アイコンのアトラス
        /// </summary>
        public SpriteAtlas FoodIconAtlas => foodIconAtlasSetting.GetCachedSpriteAtlas();

        [SerializeField] private SpriteAtlasSetting expansionItemIconAtlasSetting = default;

        [SerializeField]
        private SpriteAtlasSetting gachaButtonAtlasSetting = default;

        /// <summary>
        /// ガチャボタン（右下のリターンや10回引くとか）のアトラス
        /// </summary>
        public SpriteAtlas GachaButtonAtlas => gachaButtonAtlasSetting.GetCachedSpriteAtlas();

        /// <summary>
        /// 拡張アイテムアイコンのアトラス
        /// </summary>
        public SpriteAtlas ExpansionItemIconAtlas => expansionItemIconAtlasSetting.GetCachedSpriteAtlas();

        [SerializeField]
        private SpriteAtlasSetting questBannerAtlasSetting = default;

        /// <summary>
        /// クエストバナーのアトラス
        /// </summary>
        public SpriteAtlas QuestBannerAtlas => questBannerAtlasSetting.GetCachedSpriteAtlas();

        [SerializeField]
        private SpriteAtlasSetting profileDegreePlateAtlasSetting = default;

        /// <summary>
        /// プロフィール称号プレートのアトラス
        /// </summary>
        public SpriteAtlas ProfileDegreePlateAtlas => profileDegreePlateAtlasSetting.GetCachedSpriteAtlas();

        public SpriteAtlas IconAtlas => iconAtlasSetting.GetCachedSpriteAtlas();

        /// <summary>
        /// アトラスのロード
        /// ロードし終わるまで処理はブロックされる
        /// </summary>
        public async Task Initialize()
        {
            // Each Load is awaited before the next one starts, so the atlases load one at a time
            // in the listed order. An exception from any of them ends Initialize and leaves the
            // later ones unloaded.
            await commonComponentAtlasSetting.Load(true);
            await iconAtlasSetting.Load(true);
            await unitIconAtlasSetting_00.Load(true);
            await unitIconAtlasSetting_01.Load(true);
            await guardianIconAtlasSetting.Load(true);
            await accessoryIconAtlasSetting.Load(true);
            await menuAtlasSetting.Load(true);
            await itemIconAtlasSetting.Load(true);
            await statusRaisingIconAtlasSetting.Load(true);
            await questMapIconAtlasSetting.Load(true);
            await seafoodIconAtlasSetting.Load(true);
            await fishingBaitIconAtlasSetting.Load(true);
            await foodIconAtlasSetting.Load(true);
            await questBannerAtlasSetting.Load(true);
            await profileDegreePlateAtlasSetting.Load(true);
            // UI atlases load last, in array order. A setting added as a new field is loaded by
            // Initialize only if a Load call for it is also added to this method.
            foreach (var uiAtlasSetting in uiAtlasSettings)
            {
                await uiAtlasSetting.Load(true);
            }
        }

        public async Task LoadGachaButton()
        {
            // The property returns what GetCachedSpriteAtlas gives, so the load runs only while
            // that is null. Once an atlas comes back, further calls do nothing.
            if (GachaButtonAtlas == null)
            {
                await gachaButtonAtlasSetting.Load(true);
            }
        }
    }
}
