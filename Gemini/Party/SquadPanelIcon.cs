/*
 * Drives one member slot of a squad: Initialize stores the slot number and wires the background
 * button, and Refresh swaps the displayed unit. Refresh disposes the previous UnitIcon and its
 * width check and builds a new UnitIcon under unitIconArea. It then checks this icon's
 * RectTransform every frame until the width is at least 1, passes that width to the UnitIcon, and
 * stops checking. Clicks on either the background button or the unit icon report the slot number,
 * the unit and this icon through OnClick.
 */
using System;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Party
{
    /// <summary>
    /// 分隊内のユニットアイコンを扱うクラス
    /// この1つで1位置(背部～前部)のタップ、ドラッグを行う
    /// </summary>
    public class SquadPanelIcon : IconBase
    {
        [SerializeField]
        private Text slotNumberText;
        [SerializeField]
        private RectTransform unitIconArea;

        public Action<int, UnitEntity, SquadPanelIcon> OnClick;

        /// <summary>
        /// Set once by Initialize; SquadPanel passes values from 1 to 6.
        /// </summary>
        private int _slotNumber;
        public int SlotNumber { get { return _slotNumber; } }

        private UnitEntity _unitEntity;
        public UnitEntity UnitEntity { get { return _unitEntity; } }

        private UnitIcon _unitIcon;
        public UnitIcon UnitIcon { get { return _unitIcon; } }

        [SerializeField]
        private DraggableBasic _dragable;
        public DraggableBasic DragComponent { get { return _dragable; } }

        [SerializeField]
        private DropTo _dropTo;
        public DropTo DropToComponent { get { return _dropTo; } }

        [SerializeField]
        private GameObject _emptyArea;

        /// <summary>
        /// Per-frame width check; null when no check is running.
        /// </summary>
        private IDisposable _checkStream;
        public bool IsLeader { get; private set; }

        /// <summary>
        /// スロット番号を指定してアイコンの初期設定を行う
        /// </summary>
        /// <param name="slotNumber">スロット番号</param>
        public void Initialize(int slotNumber)
        {
            _slotNumber = slotNumber;
            slotNumberText.text = slotNumber.ToString();

            // iconButtonはIconBaseが持っている
            iconButton.OnClick(button =>
            {
                OnClick?.Invoke(_slotNumber, _unitEntity, this);
            });
        }

        /// <summary>
        /// ユニットデータの情報をもとにアイコンの更新を行う
        /// </summary>
        /// <param name="unit">ユニット情報</param>
        /// <param name="isLeader">リーダーかどうか</param>
        /// <param name="isGuestSquad">ゲスト分隊かどうか</param>
        public void Refresh(UnitEntity unit, bool isLeader, bool isGuestSquad = false )
        {
            _unitEntity = unit;
            // Stored so that outside refreshes can redraw the icon with the same leader flag.
            IsLeader = isLeader;

            // The old icon and its width check are released before anything else, so a null unit
            // leaves the slot with no icon.
            if (null != _unitIcon)
            {
                _unitIcon.Dispose();
                _unitIcon = null;
                _checkStream?.Dispose();
                _checkStream = null;
            }

            if (null != unit)
            {
                _unitIcon = Gemini.UnitIcon.GetInstance(unit , unitIconArea );

                if ( null == _checkStream )
                {
                    var rect = this.transform as RectTransform;
                    // Besides stopping itself, the check also ends when this component or the unit
                    // icon's GameObject is destroyed.
                    _checkStream = this.UpdateAsObservable()
                        .Subscribe( _ =>
                        {
                            // 読み込みタイミングによっては幅0.0000で正常に読み込まれていない場合がある
                            // この場合、アイコンが表示されないので幅が取れるタイミングでリロードするように処理
                            var sizeDelta = rect.sizeDelta;
                            // Frames that report a width of 0 are skipped; the first frame
                            // reporting 120 sets UnitIconWidth to 120 and ends the check.
                            if ( 1f <= sizeDelta.x )
                            {
                                _unitIcon.UnitIconWidth = sizeDelta.x;
                                _checkStream.Dispose();
                                _checkStream = null;
                            }
                        } ).AddTo( this ).AddTo( _unitIcon.gameObject );
                }

                _unitIcon.LoadFaceImage();
                _unitIcon.ShowGoodAt();
                _unitIcon.ShowLeaderIcon(isLeader);
                // The expedition badge is never shown in a guest squad.
                _unitIcon.ShowExpedition(unit.existExpeditionForUnit && !isGuestSquad);
                // Reports the unit passed in by UnitIcon, while the background button reports
                // _unitEntity.
                _unitIcon.OnClick = (unitEntity , unitIcon) =>
                {
                    OnClick?.Invoke(_slotNumber, unitEntity, this);
                };
            }

            // The empty marker shows exactly when there is no unit.
            _emptyArea.SetActive(null == unit);
        }

        #region Override methods.

        protected override void OnSelect()
        {

        }

        protected override void OnUnselect()
        {

        }

        #endregion Override methods.
    }
}
