/*
 * Shows a character stand image in a slot and fades it in from transparent white. Instance sorts
 * standImagePath into a unit stand (a 10-digit id plus a 2-digit variation) or an extra stand
 * image. Preload places the chosen image in the command loader's cache under its asset path, and
 * OnDead calls SudCount on the cache entry at that same path. OnStart loads through
 * ScenarioStandLoader; when loading finishes it positions and sorts the stand, then runs the fade.
 * A non-stop stand's fade waits in the model's StandImageUpdate list until a later ordinary stand
 * releases every waiting fade. CalcCanvasPosition is a static helper that converts a position type
 * and offset into canvas coordinates.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Gemini.Config;
using Gemini.ScenarioEditor;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "Character", DisplayName = "Stand Character Setting", SimpleDescription = "Stand(立ち絵)の表示設定")]
    public class ScStand : ScenarioCommand, IPreloadable
    {
        [SerializeField, Tooltip("表示Slot(略 : 可)")] private int slot = 0;
        [SerializeField, Tooltip("キャラクターリソースID")] private string standImagePath;
        [SerializeField, ListAsEnum(typeof(ScenarioPositionWidthType)), Tooltip("初期表示位置(略 : 可)")] private string positionType = null;
        [SerializeField, Tooltip("初期位置からX座標にずらす値(略 : 可)")] private float offsetX;
        [SerializeField, Tooltip("初期位置からY座標にずらす値(略 : 可)")] private float offsetY;

        /// <summary>
        /// Built from offsetX and offsetY by InitializeConstructor or the code constructor;
        /// changing the serialized fields alone does not update it.
        /// </summary>
        private Vector2 offset;
        private bool isReverse;
        private long unitId;
        private int variationNo;
        private string sortOrder;

        /// <summary>
        /// A negative value (the default of -1) means 0.2 s; otherwise the value is in
        /// milliseconds.
        /// </summary>
        [SerializeField, Tooltip("キャラクターのフェードイン時間(ミリ秒)(略 : 可)")] private float fadeinTime = -1;
        /// <summary>
        /// The fade length in seconds, computed in OnStart and used for both the fade and the delay
        /// before finishing.
        /// </summary>
        private float _fadeInTime;

        [SerializeField, Tooltip("クロスフェード")] private bool isCrossFade;
        /// <summary>
        /// When true, this stand's fade is queued and the scenario moves on at once; the fade
        /// starts together with the next ordinary stand.
        /// </summary>
        [SerializeField, Tooltip("次のステップで同時に表示を行うか")] private bool isNonStop;
        private bool isExtra;

        private StandCharacterFadeAnimation _fadeInAnim;
        private StandCharacterFadeAnimation _fadeOutAnim;

        public ScStand() { }

        public ScStand(int slot, string standUnitId, string positionType, float offsetX = 0f, float offsetY = 0f, string reverse = "off", string sortOrder = "front")
        {
            this.slot = slot;
            this.standImagePath = standUnitId;
            this.positionType = positionType;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.offset = new Vector2(this.offsetX, this.offsetY);
            this.sortOrder = sortOrder;
        }

        public override void InitializeConstructor()
        {
            this.offset = new Vector2(this.offsetX, this.offsetY);
        }

        public override CommandType Instance<CommandType>(CommandLoader command, bool isR18 = false)
        {
            // Resets the parse results so that values from an earlier Instance call cannot leak
            // into this one.
            this.unitId = 0l;
            this.variationNo = 0;
            this.commandLoader = command;
            // gml holds the isR18 flag; Preload, OnStart and OnDead use it to choose the R18 unit
            // image setting.
            this.gml = isR18;
            this.isExtra = false;

            // Needs at least 11 characters and a numeric 10-character prefix. For "123456789001",
            // unitId = 1234567890 and variationNo = 1. With exactly 11 characters, the last two
            // overlap the id. A failed id parse leaves unitId at 0, and the path is treated as
            // extra.
            if (this.standImagePath.Length >= 11 && long.TryParse(this.standImagePath.Substring(0, 10), out this.unitId))
            {
                // When the prefix parses but the tail does not, the path is still treated as
                // extra, and the parsed unitId is kept but not used for loading.
                if (!int.TryParse(this.standImagePath.Substring(this.standImagePath.Length - 2), out this.variationNo))
                {
                    // 末尾2桁がバリエーションでない場合は、Extra
                    this.isExtra = true;
                }
            }
            else
            {
                this.isExtra = true;
            }
            return this as CommandType;
        }

        public async Task Preload()
        {
            if (this.isExtra)
            {
                await Preload(ExtraStandImageSetting.CreateInstance(standImagePath));
            }
            else if (this.gml)
            {
                await Preload(UnitR18StandImageSetting.CreateInstance(this.unitId, this.variationNo));
            }
            else
            {
                await Preload(UnitStandImageSetting.CreateInstance(this.unitId, this.variationNo));
            }
        }

        /// <summary>
        /// The cache key is the asset path. OnDead rebuilds the same key, so both methods must pick
        /// the image setting in the same way.
        /// </summary>
        private async Task Preload(ImageSettingBase imageSettingBase)
        {
            var key = imageSettingBase.GetAssetNamePath();
            await this.commandLoader.PreloadCacheData(key, false,
                                                async () =>
                                                {
                                                    return await PreloadData(imageSettingBase);
                                                });
        }

        private async Task<object> PreloadData(ImageSettingBase imageSettingBase)
        {
            return (await imageSettingBase.Load(false));
        }

        public override void OnStart(ScenarioMainModel model)
        {
            // OnCompleted is assigned before the load calls below, so the handler is already in
            // place when loading finishes.
            var standLoader = new ScenarioStandLoader(model, this.slot);
            standLoader.OnCompleted = () =>
            {
                // The third argument tells the loader whether this is a unit stand, i.e. not an
                // extra image.
                standLoader.SetPosition(this.positionType, this.offset, !this.isExtra);
                this.Sort();
                var stand = model.CharacterSlotManager.GetSlotCharacter(this.slot).Stand;

                // If the slot has no stand after loading, the command advances without a fade.
                if (stand == null)
                {
                    this.ToNextState();
                    return;
                }

                stand.gameObject.SetActive(true);

                if (this.isCrossFade)
                {
                    // The cross-fade is reserved only after loading; the stand was moved behind
                    // before loading began.
                    model.ScenarioMainCharacterStandPanel.ReservCrossFade(this.slot);
                }

                Color fromCol = Color.white;
                fromCol.a = 0;
                Color toCol = Color.white;

                // Converts milliseconds to seconds, e.g. 300 gives 0.3. A fadeinTime of -1 uses
                // the 0.2 s default.
                this._fadeInTime = (this.fadeinTime < 0) ? 0.2f : this.fadeinTime / 1000;
                this._fadeInAnim = new StandCharacterFadeAnimation(stand);

                // Starts false; the subscriber acts only when it receives true, so setting true is
                // what triggers the fade.
                var notifier = new BooleanNotifier(false);
                notifier.Subscribe(x =>
                {
                    if (x)
                    {
                        {
                            // Starts the alpha fade at once and, after the same number of seconds,
                            // removes the back image for this slot. It then advances the command,
                            // unless it is non-stop, which has already advanced.
                            Observable.ReturnUnit()
                            .Do(_ =>
                            {
                                this._fadeInAnim
                                .SetMainModel(model)
                                .PlayFadeAnimation(fromCol, toCol, this._fadeInTime, () => { });
                            })
                            .Delay(TimeSpan.FromSeconds(this._fadeInTime))
                            .Subscribe(_ =>
                            {
                                model.ScenarioMainCharacterStandPanel.RemoveBack(this.slot);
                                if (!isNonStop)
                                {
                                    this.ToNextState();
                                }
                            });
                        }
                    }
                });

                // 加算表示時はフェード終了を待たない
                if (isNonStop)
                {
                    // The notifier is parked in the shared list and the command advances now; the
                    // fade waits until a later ordinary stand sets the notifier to true.
                    model.StandImageUpdate.Add(notifier);
                    this.ToNextState();
                }
                // 通常表示時はフェード終了を待つ
                else
                {
                    // Releases every queued non-stop fade so that they start alongside this one.
                    // Clearing the list makes each of them fire only once.
                    foreach (var value in model.StandImageUpdate)
                    {
                        value.Value = true;
                    }
                    model.StandImageUpdate.Clear();
                }
                // An ordinary stand sets true here and starts its own fade; a non-stop stand keeps
                // its notifier false while it waits.
                notifier.Value = !isNonStop;
            };

            if (this.isCrossFade)
            {
                model.ScenarioMainCharacterStandPanel.BehindStandImage(this.slot);
            }

            if (this.isExtra)
            {
                // The audio source data for the slot is keyed by the image path for extra images,
                // with null treated as empty, and by the unit id text otherwise.
                model.ScenarioAudioSourceManager.AddAudioSourceData(this.slot, (this.standImagePath ?? ""));
                standLoader.LoadExtraStand(this.standImagePath);
            }
            else
            {
                model.ScenarioAudioSourceManager.AddAudioSourceData(this.slot, $"{this.unitId}");
                standLoader.LoadUnitStand(this.unitId, this.variationNo, this.gml);
            }

            // Called right after loading starts; a further call comes from the fade's end or from
            // the missing-stand path.
            this.ToNextState();
        }

        public override void OnExecute(ScenarioMainModel model, float delta)
        {
        }

        /// <summary>
        /// Rebuilds the asset path that Preload cached and calls SudCount on that cache entry. An
        /// extra image returns early, so the unit branch below is skipped.
        /// </summary>
        public override void OnDead(ScenarioMainModel model)
        {
            var assetNamePath = "";
            if (this.isExtra)
            {
                assetNamePath = ExtraStandImageSetting.CreateInstance(this.standImagePath).GetAssetNamePath();
                this.commandLoader.GetCacheData(assetNamePath, false)?.SudCount();
                return;
            }

            if (this.gml)
            {
                assetNamePath = UnitR18StandImageSetting.CreateInstance(this.unitId, this.variationNo).GetAssetNamePath();
            }
            else
            {
                assetNamePath = UnitStandImageSetting.CreateInstance(this.unitId, this.variationNo).GetAssetNamePath();
            }

            this.commandLoader.GetCacheData(assetNamePath, false)?.SudCount();

        }

        //Sort処理を中央に集約
        private void Sort()
        {
            // Without a command loader or its model there is nothing to sort against, so the call
            // is skipped.
            if (this.commandLoader == null || this.commandLoader.ScenarioMainModel == null)
            {
                return;
            }

            CharacterSortOrder characterSortOrder = new CharacterSortOrder(this.commandLoader.ScenarioMainModel);
            characterSortOrder.Sort(slot, SortType.Character);
        }

        //スクリーン座標を計算する
        public static Vector2 CalcCanvasPosition(string positionType, Vector2 offset)
        {
            // The x offset is divided by RatioStandPositionX before the base x is added. The
            // result's y is offset.y plus RatioStandPositionY, without the base y. For example, an
            // x offset of 100 with a ratio of 2 gives base.x + 50.
            Vector3 basePosition = new ScenarioScreenPosition().CalcCanvasPosition(positionType);
            Vector2 resultPosition = offset;
            resultPosition.x /= ScenarioConfig.RatioStandPositionX;
            resultPosition.y += ScenarioConfig.RatioStandPositionY;
            resultPosition.x += basePosition.x;

            return resultPosition;
        }
    }
}
