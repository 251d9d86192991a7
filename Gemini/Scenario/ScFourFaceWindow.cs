/*
 * Shows or hides a character image in one of four corner cut-in windows. Instance splits
 * characterPath into a unit id and a variation number, or marks a part as -1 when it cannot be
 * parsed. Preload uses the same split to warm either a unit stand image or an extra stand image.
 * In OnStart, an empty position hides every window, and a position with no paths hides that one
 * window. Otherwise the sprite loads asynchronously and is then shown. isCompleted holds OnExecute
 * back from advancing until the window has been filled.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using GeServerAgent;
using GeServerAgent.Model.Entity.ViewModel.Resource;
using GeServerAgent.Utility;
using Gemini.Config;
using Gemini.ScenarioEditor;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "Character", DisplayName = "Four Face Window Setting", SimpleDescription = "画面の4隅に表示するキャラクターの設定")]
    public class ScFourFaceWindow : ScenarioCommand, IPreloadable
    {
        [SerializeField, ListAsEnum(typeof(ScenarioFourFaceWindowType)), Tooltip("顔ウィンドウの表示位置(略 : 可)")] private string facePosition = "";
        [SerializeField, Tooltip("キャラクターリソースID")] private string characterPath = "";
        [SerializeField, ListAsEnum(typeof(ScenarioColorType)), Tooltip("キャラクターイメージの色(略 : 可)")] private string characterColor = "";

        /// <summary>
        /// These two are set only by the code-built constructor; commands configured in the editor
        /// leave them empty.
        /// </summary>
        private string backgroundPath = "";
        private string backgroundColor = "";

        private long unitId;
        private int variationNo;

        private Sprite _sprite;
        /// <summary>
        /// Lets OnExecute call ToNextState only after the asynchronous load has shown the window.
        /// </summary>
        private bool isCompleted;

        public ScFourFaceWindow() { }

        public ScFourFaceWindow(string facePosition, string characterPath, string characterColor, string backgroundPath, string backgroundColor)
        {
            this.facePosition = facePosition;
            this.characterPath = characterPath;
            // An empty or null colour falls back to white.
            this.characterColor = string.IsNullOrEmpty(characterColor) ? ScenarioColorType.white.ToString() : characterColor;
            this.backgroundPath = backgroundPath;
            this.backgroundColor = string.IsNullOrEmpty(backgroundColor) ? ScenarioColorType.white.ToString() : backgroundColor;
        }

        public override CommandType Instance<CommandType>(CommandLoader command, bool isR18 = false)
        {
            this.commandLoader = command;

            if (!string.IsNullOrEmpty(characterPath))
            {
                // The first 10 characters are read as the unit id, e.g. "1234567890xx01" gives
                // 1234567890. Shorter or non-numeric paths give -1. An empty path leaves both
                // fields at their defaults.
                if (characterPath.Length < 10 || !long.TryParse(characterPath.Substring(0, 10), out this.unitId))
                {
                    this.unitId = -1;
                }

                // The last two characters are read as the variation number, so "...01" gives 1. A
                // non-numeric tail gives -1.
                if (characterPath.Length < 2 || !int.TryParse(characterPath.Substring(characterPath.Length - 2), out this.variationNo))
                {
                    this.variationNo = -1;
                }
            }

            return this as CommandType;
        }

        public async Task Preload()
        {
            if (!string.IsNullOrEmpty(backgroundPath))
            {
                await BackgroundImageSetting.CreateInstance(backgroundPath).Preload();
            }

            // A unit id of 0 or -1 fails this test, so such paths are loaded as extra stand images
            // by name.
            if (this.unitId > 0 && this.variationNo >= 0)
            {
                var unit = UnitStandImageSetting.CreateInstance(unitId, 0);
                unit.variationNo = this.variationNo;
                await unit.Preload();
            }
            else if (!string.IsNullOrEmpty(characterPath))
            {
                await ExtraStandImageSetting.CreateInstance(characterPath).Preload();
            }
        }

        public override void OnStart(ScenarioMainModel model)
        {
            // Starts as true so the early hide paths below let OnExecute advance; it is set to
            // false only when a load is started.
            this.isCompleted = true;

            if (string.IsNullOrEmpty(facePosition))
            {
                model.ScenarioMainCutinPanel.HideAllCutinPanel();
                this.ToNextState();
                return;
            }

            var windowType = GetWindowType(facePosition);

            // Only characterPath decides which sprite loads. If just a background path is given,
            // the load step loads nothing, a warning is logged, and the window is shown with a
            // null sprite.
            if (string.IsNullOrEmpty(backgroundPath) && string.IsNullOrEmpty(characterPath))
            {
                model.ScenarioMainCutinPanel.HideCutinPanel(windowType);
            }
            else
            {
                this.isCompleted = false;

                // The first delegate loads the sprite asynchronously; the second runs afterwards
                // and fills the window.
                new ScenarioResourceLoader(model.ScenarioMainButtonPanel.SwitchRaycastTargetButtonPanels).Load(async () =>
                {
                    if (this.unitId > 0 && this.variationNo >= 0)
                    {
                        var instance = UnitStandImageSetting.CreateInstance(this.unitId, 0);
                        instance.variationNo = this.variationNo;
                        this._sprite = await instance.Load(true);
                    }
                    else if (!string.IsNullOrEmpty(characterPath))
                    {
                        var instance = ExtraStandImageSetting.CreateInstance(characterPath);
                        this._sprite = await instance.Load(true);
                    }
                },
                () =>
                {
                    // The lookup uses the parsed ids even for extra images, where they are 0 or
                    // -1. A missing Resource model yields null.
                    var resourceViewSetting = ServerProvider.Model.Resource?.GetUnitResourceViewSetting(this.unitId, this.variationNo);
                    if (this._sprite == null)
                    {
                        GeLogger.Warning("ScenarioCommand : [faceWindow] StandSprite is null. CharacterPath => " + this.characterPath);
                    }
                    // A zero pivot is used when no sprite is available.
                    Vector2 imagePivot = new Vector2(0.0f, 0.0f );
                    if (this._sprite != null)
                    {
                        imagePivot = ImageUtilityConfig.GetImagePivot(resourceViewSetting, this._sprite, true);
                    }

                    model.ScenarioMainCutinPanel.VisibleCutinPanel(windowType, this._sprite, ScenarioColorName.GetColor(characterColor), imagePivot);
                    this.isCompleted = true;
                });
            }

            // Called once here; OnExecute calls it again when isCompleted becomes true.
            this.ToNextState();
        }

        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            if (this.isCompleted)
            {
                this.ToNextState();
            }
        }

        private FaceWindowType GetWindowType(string facePosition)
        {
            // Matching is exact and case-sensitive. Any other value, such as "LeftUp", falls back
            // to the upper-left window.
            switch (facePosition)
            {
                case "leftup":
                    return FaceWindowType.LeftUp;
                case "leftdown":
                    return FaceWindowType.LeftDown;
                case "rightup":
                    return FaceWindowType.RightUp;
                case "rightdown":
                    return FaceWindowType.RightDown;
            }

            return FaceWindowType.LeftUp;
        }
    }
}
