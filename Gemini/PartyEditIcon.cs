/*
 * Shows one unit as a selectable icon and dims it with a number when it is picked. Assigning
 * UnitEntity pushes the unit through a reactive property into the face, rarity background, frame,
 * elemental and lock images. Initialize or SetSelectNumberColor must run first, because they call
 * Bind, which attaches that subscription and the click handlers. Until then, a unit that is set is
 * held but not drawn. Each icon that draws a unit records itself in a static map keyed by player
 * unit id, so GetCachedInstance can find the icon that most recently showed that unit.
 */
namespace Gemini
{
    using UnityEngine;
    using UnityEngine.UI;
    using System;
    using UniRx;
    using GeServerAgent.Model.Service;
    using static GeServerAgent.ServerProvider;
    using GeServerAgent.Model.Entity.ViewModel.Unit;
    using Gemini.Resource.Cache;
    using GeServerAgent.Utility;
    using GeServerAgent.Model.Entity.Define;
    using GeServerAgent.Model.Entity;
    using Gemini.Party;

    [Obsolete("rename to UnitIcon")]
    public class PartyEditIcon : MonoBehaviour
    {
        [SerializeField]
        protected Button          iconButton;

        [SerializeField]
        private Image             rarityBG;

        [SerializeField]
        private Image             characterIcon;

        [SerializeField]
        private Image             rarityFrame;

        [SerializeField]
        private Image             elementalIcon;

        [SerializeField]
        private Text              selectedNumText;

        [SerializeField]
        private Transform         logoRoot;

        [SerializeField]
        private GameObject        protectionIcon;

        /// <summary>
        /// Guards Bind so the unit subscription and button handlers are attached at most once per
        /// icon, however often SetSelectNumberColor runs.
        /// </summary>
        private bool _binded = false;
        public  Button  IconButton                          { get { return this.iconButton; } }
        public  bool    IsColorAnim                         { get; set; }
        public  int     SelectedNumber                      { get; private set; }

        /// <summary>
        /// Shared by every instance. This class only adds or overwrites entries, so each id maps to
        /// the last icon that drew that unit.
        /// </summary>
        static GeServerAgent.Utility.HashMap<long, PartyEditIcon> instanceCache = new GeServerAgent.Utility.HashMap<long, PartyEditIcon>(16);
        public static PartyEditIcon GetCachedInstance(long playerUnitId)
        {
            // Stays null, and is returned as null, when no icon has drawn this player unit id yet.
            PartyEditIcon result = null;
            instanceCache.TryGetValue(playerUnitId, out result);
            return result;
        }

        /// <summary>
        /// UniRx ReactiveProperty replays its current value on Subscribe. A unit assigned before
        /// Bind is therefore drawn as soon as Bind runs. Setting an equal value again does not
        /// redraw by default.
        /// </summary>
        private UniRx.ReactiveProperty<UnitEntity>      _unitEntity           = new ReactiveProperty<UnitEntity>();
        public  UnitEntity                              UnitEntity
        {
            get
            {
                return this._unitEntity.Value;
            }
            set
            {
                this._unitEntity.Value = value;
            }
        }
        public  Image           RarityBG                           { get { return this.rarityBG; } }
        public  Image           CharacterIcon                      { get { return this.characterIcon; } }
        public  Image           RarityFrame                        { get { return this.rarityFrame; } }
        public  Image           ElementalIcon                      { get { return this.elementalIcon; } }
        public  Action<UnitEntity> OnClick                         { get; set; }

        public void Initialize()
        {
            Initialize(null);
        }

        public void Awake()
        {
        }

        /// <summary>
        /// Both arguments are ignored. The call only resets the selection to 0, which clears the
        /// number, restores full colour and binds the icon.
        /// </summary>
        public void Initialize(IconStatusType[] inTypes, int[] inTeamNo = null)
        {
            SetSelectNumberColor(0);
        }

        public Color Color                         { get { return iconButton.image.color; } }
        /// <summary>
        /// For example, 3 sets the text to "3" and tints to grey 0.32, while 0 or any negative
        /// number blanks the text and tints white. Either branch then ends in Bind.
        /// </summary>
        public void  SetSelectNumberColor(int selectedNumber)
        {
            SelectedNumber = selectedNumber;

            if (selectedNumber <= 0)
            {
                selectedNumText.text = "";
                SetColor(new UnityEngine.Color(1f, 1f, 1f, 1f));
            }
            else
            {
                selectedNumText.text = selectedNumber.ToString();
                SetColor(new UnityEngine.Color(0.32f, 0.32f, 0.32f, 1f));
            }
            Bind();
        }

        public void SetText(string str)
        {
            selectedNumText.text = str;
        }

        /// <summary>
        /// The same tint goes to the button image and the rarity background, frame and elemental
        /// images. No other image is changed here.
        /// </summary>
        public void SetColor(UnityEngine.Color col)
        {
            this.iconButton.image.color = col;
            this.RarityBG.color         = col;
            this.RarityFrame.color      = col;
            this.ElementalIcon.color    = col;
        }

        public void ShowProtectionIcon(bool show)
        {
            protectionIcon.SetActive(show);
        }

        private void Bind()
        {
            if (_binded) return;
            _binded = true;

            _unitEntity.Subscribe(unit =>
            {
                // A null unit leaves whatever sprites and map entry the icon already had.
                if (  unit == null  )
                {
                    return;
                }

                ShowProtectionIcon(unit.IsLock);
                CharacterIcon.sprite = UnitFaceImageSetting.CreateInstance(unit.UnitId.Value, unit.VariationNumber).GetCachedSprite();

                UnitRarityIconSet rarityIconSet = SingletonMonoBehaviour<UnitIconResourceCache>.Instance.UnitRarityIconSet;
                RarityBG.sprite                 = rarityIconSet.GetBack(unit.Rarity, unit.IsBurstLevelMax);
                RarityFrame.sprite              = rarityIconSet.GetFrame(unit.Rarity, unit.IsBurstLevelMax);
                ElementalIcon.sprite            = rarityIconSet.GetElemental(unit.BattleAttribute);

                #region dictionaly
                // An earlier icon registered under the same player unit id is replaced, so the map
                // always points at the icon bound most recently.
                if (instanceCache.ContainsKey(unit.PlayerUnitId.Value))
                {
                    instanceCache[unit.PlayerUnitId.Value] = this;
                }
                else
                {
                    instanceCache.Add(unit.PlayerUnitId.Value, this);
                }
                #endregion // dictionaly
            });

            IconButton.OnLongClick( _ =>
            {
            });
            IconButton.OnClick( button =>
            {
                // The unit is read when the click happens, not when the handler is attached, so it
                // reflects the latest assignment and may be null.
                this.OnClick?.Invoke(UnitEntity);
            });
        }
    }
}
