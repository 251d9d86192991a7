/*
 * Hosts common dialogs. On each dialog request from the view model it shows its view layer,
 * instantiates a CommonDialog under itself, initializes it and tracks its game object in a list
 * shared with the tutorial model. A hide request destroys every tracked dialog and empties the
 * list. Sibling requests move the whole layer in its parent's draw order, with Save and Restore
 * bracketing a temporary move.
 */
using Gemini.Resource.Sound;
using GeServerAgent.Model.Service;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Gemini
{
    public class CommonDialogLayer : DefaultBinder
    {
        public enum CommonDialogSiblingState
        {
            Save,
            LastSibling,
            SecondFromLast,
            Restore,
        }

        [SerializeField] private CommonDialog commonDialogPrefab;

        public override void Bind(SceneModel model)
        {
            var layer = GetComponent<ViewLayer>();

            model.View.OnCommonDialog.Subscribe(args =>
            {
                layer.Show();
                // Moving the layer to the end of its siblings draws it and its dialogs above the
                // other siblings.
                if (args.isDialogDisplayAwaysInFront)
                {
                    transform.SetAsLastSibling();
                }

                var commonDialog = Instantiate(commonDialogPrefab, transform);
                commonDialog.Initialize(model, args);
                commonDialog.ScrollToTop();

                // Destroyed objects compare equal to null in Unity, so entries for dialogs that
                // closed themselves are dropped before the new one is added.
                commonDialogs.RemoveAll((x) => x == null);
                commonDialogs.Add(commonDialog.gameObject);

                model.View.Tutorial.CommonDialogLayer.SendCommonDialog(commonDialog);
                // The tutorial model receives this same list, not a copy, so later changes to it
                // are visible there.
                model.View.Tutorial.CommonDialogLayer.CommonDialogList = commonDialogs;
            }).AddTo(Disposables);

            model.View.OnHideDialog.Subscribe(_ =>
            {
                foreach (var c in commonDialogs)
                {
                    if (c != null)
                    {
                        Destroy(c);
                    }
                }
                commonDialogs.Clear();
                model.View.Tutorial.CommonDialogLayer.CommonDialogList = commonDialogs;
            }).AddTo(Disposables);

            model.OnCommonDialogSibling.Subscribe(InvokeCommonDialogSibling).AddTo(Disposables);
        }

        /// <summary>
        /// Set by Save to put the layer back at the index it had then. Restore runs it once and
        /// clears it, so a Restore without a prior Save does nothing.
        /// </summary>
        private System.Action _saveAsSibling;
        private List<GameObject> commonDialogs = new List<GameObject>();

        private void InvokeCommonDialogSibling(CommonDialogSiblingState state)
        {
            switch (state)
            {
                case CommonDialogSiblingState.Save:
                    var saveIndex = transform.GetSiblingIndex();
                    _saveAsSibling = () =>
                    {
                        transform.SetSiblingIndex(saveIndex);
                    };
                    break;

                case CommonDialogSiblingState.LastSibling:
                    transform.SetAsLastSibling();
                    break;

                // Moving to the end and then back one places the layer just below the last
                // sibling; with five siblings it goes to index 4 and then to 3.
                case CommonDialogSiblingState.SecondFromLast:
                    transform.SetAsLastSibling();
                    var worldIndex = transform.GetSiblingIndex();
                    transform.SetSiblingIndex(worldIndex - 1);
                    break;

                case CommonDialogSiblingState.Restore:
                    _saveAsSibling?.Invoke();
                    _saveAsSibling = null;
                    break;
            }
        }
    }
}
