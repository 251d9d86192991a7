/*
 * Loads a standing-picture sprite for one slot (an extra image, a unit stand or an R18 unit stand)
 * and places it on the scenario stand panel. Each load passes two delegates to
 * ScenarioResourceLoader. The first fetches the sprite and calls SetImage, which assigns it and
 * registers it with the slot manager. The second builds switchSprite, which fires OnCompleted,
 * zeroes the alpha, sets the pivot and offsets the position. isFadeCompleted and switchSprite form
 * a handshake so that whichever side finishes last runs switchSprite, which nulls itself so it
 * runs once.
 */
namespace Gemini.Scenario
{
    public class ScenarioStandLoader
    {
        public System.Action OnCompleted { get; set; }
        private ScenarioMainModel _scenarioMainModel;
        private int slot;
        private UnityEngine.UI.Image standChara;
        /// <summary>
        /// Set to false when a load starts and to true by SetImage; tells the second delegate
        /// whether the sprite is already in place.
        /// </summary>
        private bool isFadeCompleted;
        /// <summary>
        /// The finishing step built by the second delegate; null when it has not been built yet or
        /// has already run.
        /// </summary>
        private System.Action switchSprite;
        private StandCharacterFadeAnimation _standFadeAnimation;

        public ScenarioStandLoader(ScenarioMainModel scenarioMainModel, int slot)
        {
            _scenarioMainModel = scenarioMainModel;
            this.slot = slot;
        }

        /// <summary>
        /// Needs standChara, which SetImage or AddLocalPos assigns, so call this only after a load
        /// has placed the sprite.
        /// </summary>
        public void SetPosition(string positionType, UnityEngine.Vector2 offset, bool isUnit = false)
        {
            System.Action act = null;
            act = () =>
            {
                // Once the model or the panel is gone, the position is left alone.
                if (this == null || _scenarioMainModel == null || _scenarioMainModel.ScenarioMainCharacterStandPanel == null)
                {
                    act = null;
                    return;
                }
                var pos = ScStand.CalcCanvasPosition(positionType, offset);
                // The stand is made visible with opaque white before it is moved.
                _scenarioMainModel.ScenarioMainCharacterStandPanel.VisibleStandImage(slot, UnityEngine.Color.white);
                standChara.rectTransform.anchoredPosition = pos;
            };
            act();
            // Stored on the image's ScenarioStandImageCalcSize so the placement can be rerun;
            // StandCharacterFadeAnimation calls it on every color step.
            standChara.GetComponent<ScenarioStandImageCalcSize>().CalcPos = act;
        }
        public async void LoadExtraStand(string extraImagePath)
        {
            var loader = new ScenarioResourceLoader(_scenarioMainModel.ScenarioMainButtonPanel.SwitchRaycastTargetButtonPanels);
            await loader.Load(async () =>
            {
                isFadeCompleted = false;
                var setting = ExtraStandImageSetting.CreateInstance(extraImagePath);
                // A cached sprite is used when present; unlike the unit path, a freshly loaded
                // extra sprite is not saved to the cache.
                var cache = _scenarioMainModel.CommandLoader.GetCacheData(setting.GetAssetNamePath(), false);
                UnityEngine.Sprite sp = null;
                if (cache != null && cache.Data != null && cache.Data.SpriteData != null)
                {
                    sp = cache.Data.SpriteData;
                }
                else
                {

                    sp = await setting.Load(true);

                }
                SetImage(extraImagePath, sp);
            },
            () => {
                switchSprite = () =>
                {
                    if (this == null || _scenarioMainModel == null || _scenarioMainModel.CommandLoader == null) return;
                    // OnCompleted fires before the alpha, pivot and offset are applied, here and
                    // in the unit paths.
                    OnCompleted?.Invoke();
                    var imgStand = _scenarioMainModel.ScenarioMainCharacterStandPanel.StandImages[slot];
                    // Extra images take their pivot from ScenarioExtraPivotConfig, keyed by the
                    // image path.
                    imgStand.rectTransform.pivot = ScenarioExtraPivotConfig.GetExtraPivot(extraImagePath);
                    var mat = new MonoSepiaMaterial(imgStand.material);
                    var col = mat.GetColor();
                    col.a = 0f;
                    mat.SetColor(col);
                    AddLocalPos(Config.ScenarioConfig.BaseExtraStandAnchorPos);
                    switchSprite = null;
                };
                if (isFadeCompleted)
                {
                    switchSprite?.Invoke();
                }
            });
        }

        public void LoadUnitStand(long unitId, int variationNo, bool isR18 = false)
        {
            if (!isR18)
            {
                // With two arguments this binds to the private overload, since C# prefers a
                // candidate that needs no default argument.
                LoadUnitStand(unitId, variationNo);
                return;
            }
            LoadR18UnitStand(unitId, variationNo);
        }

        private async void LoadUnitStand(long unitId, int variationNo)
        {
            var loader = new ScenarioResourceLoader(_scenarioMainModel.ScenarioMainButtonPanel.SwitchRaycastTargetButtonPanels);
            await loader.Load(async () =>
            {
                isFadeCompleted = false;
                var setting = UnitStandImageSetting.CreateInstance(unitId, variationNo);
                var cache = _scenarioMainModel.CommandLoader.GetCacheData(setting.GetAssetNamePath(), false);
                UnityEngine.Sprite sp = null;
                if (cache != null && cache.Data != null && cache.Data.SpriteData != null)
                {
                    sp = cache.Data.SpriteData;
                }
                else
                {

                    sp = await setting.Load(true);
                    // The model may have gone away during the await; in that case nothing is
                    // cached or placed.
                    if (this == null || _scenarioMainModel == null || _scenarioMainModel.CommandLoader == null) return;
                    // Saved under the same path and flag used for the lookup, so the next load of
                    // this unit hits the cache.
                    _scenarioMainModel.CommandLoader.SaveResourceData(setting.GetAssetNamePath(), false, sp);

                }
                // The slot file name has the form unitId_variationNo: 1001 and 2 give "1001_2",
                // and that string is registered with the slot manager.
                SetImage(string.Format("{0}_{1}", unitId, variationNo), sp);
            },
            () => {
                switchSprite = () =>
                {
                    if (this == null || _scenarioMainModel == null || _scenarioMainModel.CommandLoader == null) return;
                    OnCompleted?.Invoke();
                    // The server's resource setting supplies the pivot; without one, the config
                    // default pivot is used.
                    var resourceSetting = GeServerAgent.ServerProvider.Model.Resource?.GetUnitResourceViewSetting(unitId, variationNo);
                    var imgStand = _scenarioMainModel.ScenarioMainCharacterStandPanel.StandImages[slot];
                    var mat = new MonoSepiaMaterial(imgStand.material);
                    var col = mat.GetColor();
                    col.a = 0f;
                    mat.SetColor(col);
                    if (resourceSetting != null)
                    {
                        var pivot = Config.ImageUtilityConfig.GetImagePivot(resourceSetting, imgStand.sprite, false);
                        imgStand.rectTransform.pivot = pivot;
                    }
                    else
                    {
                        imgStand.rectTransform.pivot = Config.ScenarioConfig.BaseStandImagePivot;
                    }
                    AddLocalPos(Config.ScenarioConfig.BaseExtraStandAnchorPos);
                    switchSprite = null;
                };
                if (isFadeCompleted)
                {
                    switchSprite?.Invoke();
                }
            });
        }

        private async void LoadR18UnitStand(long unitId, int variationNo)
        {
            var loader = new ScenarioResourceLoader(_scenarioMainModel.ScenarioMainButtonPanel.SwitchRaycastTargetButtonPanels);
            await loader.Load(async () =>
            {
                isFadeCompleted = false;
                var setting = UnitR18StandImageSetting.CreateInstance(unitId, variationNo);
                // R18 stands skip the cache in both directions: they are always loaded and never
                // saved.
                var sp = await setting.Load(true);
                SetImage(string.Format("{0}_{1}", unitId, variationNo), sp);
            },
            () =>
            {
                switchSprite = () =>
                {
                    if (this == null || _scenarioMainModel == null || _scenarioMainModel.CommandLoader == null) return;
                    OnCompleted?.Invoke();
                    var imgStand = _scenarioMainModel.ScenarioMainCharacterStandPanel.StandImages[slot];
                    var mat = new MonoSepiaMaterial(imgStand.material);
                    var col = mat.GetColor();
                    col.a = 0f;
                    mat.SetColor(col);
                    // A zero offset only reassigns standChara; the position and pivot are left as
                    // they are.
                    AddLocalPos(UnityEngine.Vector2.zero);
                    switchSprite = null;
                };
                if (isFadeCompleted)
                {
                    switchSprite?.Invoke();
                }
            });
        }

        private void SetImage(string fileName, UnityEngine.Sprite sp)
        {
            if (this == null) return;
            if(sp == null)
            {
                // A missing sprite is only logged; the image still gets a null sprite and the slot
                // is still registered.
                GeServerAgent.Utility.GeLogger.Warning("[ScenarioStandLoader] Sprite is Null. FileName => " + fileName);
            }
            // The slot's image is captured here, and later SetPosition calls use it.
            this.standChara = _scenarioMainModel.ScenarioMainCharacterStandPanel.StandImages[slot];
            var mat = new MonoSepiaMaterial(this.standChara.material);
            var col = mat.GetColor();
            col.a = 0f;
            mat.SetColor(col);
            var character = _scenarioMainModel.CharacterSlotManager.GetSlotCharacter(slot);
            if(character != null && !character.IsEmote && character.FileName == fileName)
            {
                col.a = 1f;
            }
            this.standChara.sprite = sp;

            _scenarioMainModel.CharacterSlotManager.Set(slot,fileName,standChara);
            isFadeCompleted = true;
            // Completes the handshake if the second delegate has already built switchSprite.
            switchSprite?.Invoke();
        }
        
        // スタンドの位置調整は通常スタンドと異なるためここで実装
        private void AddLocalPos(UnityEngine.Vector2 setLocalPos)
        {
            var localPosition = setLocalPos;
            // The offset is scaled down by the stand position ratios; a ratio of 2 turns an x of
            // 100 into 50.
            localPosition.x /= Gemini.Config.ScenarioConfig.RatioStandPositionX;
            localPosition.y /= Gemini.Config.ScenarioConfig.RatioStandPositionY;
            standChara = _scenarioMainModel.ScenarioMainCharacterStandPanel.StandImages[slot];
            // The offset is added to the current anchored position, so each call moves the image
            // further.
            standChara.rectTransform.anchoredPosition += localPosition;
        }
    }
}
