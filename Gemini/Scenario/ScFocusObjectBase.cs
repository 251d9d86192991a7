/*
 * Extends the pause base with two additions: an arrow direction parsed from a serialized enum
 * name, and a helper that turns off click detection on an object's images and returns the undo
 * action.
 */
using Gemini.ScenarioEditor;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Scenario
{
    public class ScFocusObjectBase : ScFocusClickBase
    {
        [SerializeField, Tooltip("フォーカスした時の矢印の向きとアニメーション"), ListAsEnum(typeof(ScenarioTargetPositionType))]
        protected string arrowRotationType;
        protected ScenarioTargetPositionType _arrowRotation;

        public override void OnStart(ScenarioMainModel model)
        {
            _model = model;
            // Matches by enum member name. With no match, FirstOrDefault yields the enum's default
            // value 0. The parse runs before OnStartState, so subclasses can read _arrowRotation
            // there.
            _arrowRotation = ((ScenarioTargetPositionType[])Enum.GetValues(typeof(ScenarioTargetPositionType))).Where(type => type.ToString() == arrowRotationType).FirstOrDefault();
            OnStartState(model);
            ToNextState();
        }

        protected Action MakeImageRaycastTargetAct(GameObject obj)
        {
            // Includes inactive children. Only images that were raycast targets are collected, so
            // the returned action re-enables exactly those and leaves the others off.
            var images = obj.GetComponentsInChildren<Image>(true).Where(img => img.raycastTarget).ToArray();
            foreach (var image in images)
            {
                image.raycastTarget = false;
            }
            return () =>
            {
                foreach (var img in images)
                {
                    img.raycastTarget = true;
                }
            };
        }

    }
}
