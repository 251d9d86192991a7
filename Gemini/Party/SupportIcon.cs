/*
 * One slot icon in the support unit list. Initialize fixes the slot number and state and shows the
 * matching number, lock image or unlock image. Refresh replaces the unit face icon inside the
 * slot. Clicks on the slot button and on the inner unit icon both go to the single OnClick
 * callback, which receives the slot number, the current unit and the slot state.
 */
using GeServerAgent.Model.Entity.ViewModel.Unit;
using UnityEngine;
using UnityEngine.UI;
using System;
using GeServerAgent.Model.Service.ApiTask;

namespace Gemini.Party {
    /// <summary>
    /// サポートユニットのアイコン
    /// </summary>
    public class SupportIcon : IconBase {
        /// <summary>
        /// Arguments are the slot number, the unit in the slot (null when empty), this icon and the
        /// slot state. When the callback is unset, clicks do nothing.
        /// </summary>
        public System.Action<int, UnitEntity, SupportIcon, State> OnClick;

        public int SlotNumber {
            get { return _slotNumber; }
        }

        public UnitEntity UnitEntity {
            get { return _unitEntity; }
        }

        public UnitIcon UnitIcon {
             get { return _unitIcon; }
        }


        public enum State {
            Locked,      // ロック中
            Unlockable, // 隣スロットのガーディアンのレベル条件を満たさないと出現しない
            Open,     // スロットが開放されていて、UIの操作で編成できる。
        }

        public void Initialize(int slotNumber, State state) {
            _slotNumber = slotNumber;
            slotNumberText.text = slotNumber.ToString();
            this.state = state;
            // For each state exactly one of the three visuals is active: the number for Open, the
            // lock image for Locked, and the unlock image for Unlockable.
            slotNumberText.gameObject.SetActive(state == State.Open);
            LockImage.gameObject.SetActive(state == State.Locked);
            UnlockImage.gameObject.SetActive(state == State.Unlockable);
            // The handler reads the fields at click time, so after a later Refresh it reports the
            // new unit.
            iconButton.OnClick(button => {
                if (OnClick != null) {
                    OnClick(_slotNumber, _unitEntity, this, this.state);
                }
            });
        }

        public void Refresh(UnitEntity unit) {
            _unitEntity = unit;
            // The old icon is disposed before a new one is created, so refreshing never leaves two
            // unit icons in the area. Passing null just empties the slot.
            if (null != _unitIcon) {
                _unitIcon.Dispose();
                _unitIcon = null;
            }
            if (null != unit) {
                _unitIcon = UnitIcon.GetInstance(unit, unitIconArea);
                _unitIcon.LoadFaceImage();
                _unitIcon.SetUnitAbilityFadeMode(UnitAbilityIconFadeMode.DoNotFade);
                _unitIcon.ShowLeaderIcon(false);
                // The face icon's own arguments are ignored; the click is reported with this
                // slot's fields, exactly as a click on the slot button would be.
                _unitIcon.OnClick = (unitEntity, unitIcon) => {
                    if (OnClick != null) {
                        OnClick(_slotNumber, _unitEntity, this, state);
                    }
                };
            }
        }

        protected override void OnSelect() {
        }

        protected override void OnUnselect() {
        }

        [SerializeField]
        private Text slotNumberText;

        [SerializeField]
        private RectTransform unitIconArea;

        [SerializeField]
        private Image LockImage;

        [SerializeField]
        private Image UnlockImage;

        private State state;

        private int _slotNumber;
        private UnitEntity _unitEntity;
        private UnitIcon _unitIcon;
    }
}
