/*
 * Toggle button for one party slot in the copy destination picker. Initialize sets the labels and
 * the model's party number, marks the slot Disabled when asked, then binds it. Enabled buttons
 * flip between Off and On on click and publish whether they ended On. A state subscription keeps
 * the frame sprite and mask in step with the model.
 */
#region

using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Gemini.Party
{
    public class PartyCopySelectPartyNumberButton : MonoBehaviour
    {
        [SerializeField]
        private Text partyNumber;

        [SerializeField]
        private Text partyName;

        [SerializeField]
        private Button button;

        [SerializeField]
        private Image buttonImage;

        [SerializeField]
        private Sprite baseFrame;

        [SerializeField]
        private Sprite selectedFrame;

        [SerializeField]
        private GameObject mask;

        public PartyCopySelectPartyNumberButtonModel Model { get; } = new PartyCopySelectPartyNumberButtonModel();
        public Subject<bool> OnSelected = new Subject<bool>();

        public void Initialize(int number, string name, bool disabled = false)
        {
            partyName.text = name;
            partyNumber.text = number.ToString();
            Model.PartyNumber = number;
            if (disabled)
            {
                Model.State.Value = PartyCopyButtonState.Disabled;
            }
            Bind(disabled);
        }

        private void Bind(bool disabled)
        {
            if (!disabled)
            {
                // Disabled buttons get no click handler, so their state stays Disabled and
                // IsSelected stays false.
                button.OnClick(button =>
                {
                    // Off becomes On, and any other state becomes Off.
                    Model.State.Value = Model.State.Value switch
                    {
                        PartyCopyButtonState.Off => PartyCopyButtonState.On,
                        _ => PartyCopyButtonState.Off
                    };
                    OnSelected.OnNext(Model.State.Value == PartyCopyButtonState.On);
                });
            }

            // ReactiveProperty emits its current value on subscribe, so the visuals match the
            // state set in Initialize immediately.
            Model.State.Subscribe(state =>
            {
                switch (state)
                {
                    case PartyCopyButtonState.Off:
                        buttonImage.sprite = baseFrame;
                        mask.SetActive(false);
                        break;
                    case PartyCopyButtonState.On:
                        buttonImage.sprite = selectedFrame;
                        mask.SetActive(false);
                        break;
                    // Disabled keeps the base frame but shows the mask over the button.
                    case PartyCopyButtonState.Disabled:
                        buttonImage.sprite = baseFrame;
                        mask.SetActive(true);
                        break;
                }
            });
        }

        public bool IsSelected()
        {
            return Model.State.Value == PartyCopyButtonState.On;
        }

        public enum PartyCopyButtonState
        {
            Off,
            On,
            Disabled
        }

        public class PartyCopySelectPartyNumberButtonModel
        {
            public int PartyNumber;
            /// <summary>
            /// Every button starts Off until Initialize or a click changes it.
            /// </summary>
            public ReactiveProperty<PartyCopyButtonState> State = new ReactiveProperty<PartyCopyButtonState>(PartyCopyButtonState.Off);
        }
    }
}
