/*
 * Abstract base for scenario commands that act on one UI element, chosen by sceneType and command.
 * InvokeSceneModel builds a one-shot toNextState callback and sets Tag. It then sends control to a
 * per-scene router, which checks the current scene, looks up that scene's model and calls the
 * matching abstract hook. When the scene does not match, the router advances outside a tutorial
 * and otherwise just returns. After the router, the dialog canvases are enabled. Subclasses
 * register cleanup with SetDispose, and Dispose runs that cleanup and clears it.
 */
using System;
using UnityEngine;
using Gemini.ScenarioEditor;

namespace Gemini.Scenario
{
    public abstract class ScUIActionCommandBase : ScSystemBase, IDisposable
    {
        /// <summary>
        /// Scene type and command joined together. For example, "home" plus "gachaButton" gives
        /// "homegachaButton". It is set again on each InvokeSceneModel call.
        /// </summary>
        public string Tag { get; private set; }

        /// <summary>
        /// Callback for subclasses, rebuilt on every InvokeSceneModel. After running ToNextState it
        /// sets this field to null, so code that reads the field again sees it cleared.
        /// </summary>
        protected Action toNextState;
        /// <summary>
        /// Cleanup chain built by SetDispose. Dispose runs it once and then clears it.
        /// </summary>
        protected Action onDispose;

        protected abstract void InvokeHomeGachaButton(HomeModel homeModel);
        protected abstract void InvokeHomePanelMissionButton(HomeModel homeModel);
        protected abstract void InvokeHomeFooterUnitButton(HomeModel homeModel);
        protected abstract void InvokeGemMulGachaButton(GachaPageModel gachaModel);
        protected abstract void InvokeConfirmationOkButton(GachaPageModel gachaModel);
        protected abstract void InvokeGachaResultCloseButton(GachaPageModel gachaModel);
        protected abstract void InvokeHeaderHomeButton();
        protected abstract void InvokeBattleMedals(BattleModel battleModel);

        protected abstract void InvokePartyEnhanceButton1(Party.PartyPageModel partyPageModel);
        protected abstract void InvokePartyEnhanceButton2(Party.PartyPageModel partyPageModel);

        protected override bool NonTutorialSkipCommand => true;

        public ScUIActionCommandBase() { }
        public ScUIActionCommandBase(string sceneType, string command, string value) : base(sceneType, command, value) { }

        protected override void InvokeSceneModel()
        {
            toNextState = () =>
            {
                ToNextState();
                toNextState = null;
            };

            Tag = sceneType + command;
            // A scene type that matches no case dispatches nothing, so only Tag and the canvases
            // are set up.
            switch (sceneType)
            {
                case "battle":
                    InvokeBattle();
                    break;
                case "partyEnhance":
                    InvokePartyEnhance();
                    break;
                case "home":
                    InvokeHome();
                    break;
                case "gacha":
                    InvokeGacha();
                    break;
            }

            // This runs after every dispatch, including the early returns taken when the scene
            // does not match.
            ActivateCanvase();
        }

        void InvokeHome()
        {
            if (model.SceneModel.Loader.CurrentScene != SceneFlag.Home)
            {
                if (!IsTutorialActive())
                {
                    ToNextState();
                }
                return;
            }

            HomeModel homeModel = FindModel<HomeModel>();
            switch (command)
            {
                case "gachaButton":
                    InvokeHomeGachaButton(homeModel);
                    break;

                case "panelMissionButton":
                    InvokeHomePanelMissionButton(homeModel);
                    break;

                case "unitButton":
                    InvokeHomeFooterUnitButton(homeModel);
                    break;
            }
        }

        void InvokeGacha()
        {

            // This is checked before the scene test, so the header home button is invoked whatever
            // scene is current.
            if (command == "homeButton")
            {
                InvokeHeaderHomeButton();
                return;
            }

            if (model.SceneModel.Loader.CurrentScene != SceneFlag.Gacha)
            {
                if (!IsTutorialActive())
                {
                    ToNextState();
                }
                return;
            }

            GachaPageModel gachaModel = FindModel<GachaPageModel>();

            switch (command)
            {
                case "gem11GachaButton":
                    InvokeGemMulGachaButton(gachaModel);
                    break;

                case "confirmationOkButton":
                    InvokeConfirmationOkButton(gachaModel);
                    break;

                case "resultCloseButton":
                    InvokeGachaResultCloseButton(gachaModel);
                    break;

                case "homeButton":
                    InvokeHeaderHomeButton();
                    break;
            }
        }


        void InvokeBattle()
        {
            // The model is looked up before the scene check. On the battle scene, a null model
            // ends the router without advancing.
            BattleModel battleModel = FindModel<BattleModel>();

            if (model.SceneModel.Loader.CurrentScene != SceneFlag.Battle)
            {
                if (!IsTutorialActive())
                {
                    ToNextState();
                }
                return;
            }
            if (battleModel == null) return;

            switch (command)
            {
                case "medals":
                    InvokeBattleMedals(battleModel);
                    break;
            }
        }

        void InvokePartyEnhance()
        {
            var partyScene = FindModel<Party.PartyPageModel>();

            // This router has no scene check. Outside a tutorial it advances first and then still
            // goes on to the button hook if the model is found.
            if (!IsTutorialActive())
                ToNextState();

            if (partyScene == null) return;

            switch (command)
            {
                case "button1":
                    InvokePartyEnhanceButton1(partyScene);
                    break;
                case "button2":
                    InvokePartyEnhanceButton2(partyScene);
                    break;
            }
        }

        public void Dispose()
        {
            onDispose?.Invoke();
            onDispose = null;
        }

        protected void SetDispose(Action setAct)
        {
            // The first action is assigned directly and later ones are added to the multicast
            // delegate, so Dispose runs them in the order they were registered.
            if (onDispose == null)
            {
                onDispose = setAct;
            }
            else
            {
                onDispose += setAct;
            }
        }

        protected void SetMaskAlpha(float alpha)
        {
            // Does nothing if OnStart has not stored a model yet.
            model?.SetMaskAlpha(alpha);
        }

        protected void ActivateCanvase()
        {
            // Forces the dialog layer to show: its Canvas is enabled, and any CanvasGroup on it is
            // set to alpha 1.
            var canvas = GameObject.Find("PageDialogViewLayer").GetComponent<Canvas>();
            canvas.enabled = true;

            var pageDialogCanvasGroup = canvas.GetComponent<CanvasGroup>();
            if (pageDialogCanvasGroup != null)
            {
                pageDialogCanvasGroup.alpha = 1.0f;
            }

            foreach (var dialogCanvas in model.ScenarioDialogCanvases)
            {
                // Null entries, including destroyed Unity objects, are skipped so the rest of the
                // canvases are still enabled.
                if (dialogCanvas == null) continue;
                dialogCanvas.enabled = true;
            }
        }
    }
}
