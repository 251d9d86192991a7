/*
 * Shows the guardian assigned to one squad: its stand image, plus value, name, burst skill name,
 * battle attribute icon and up to eight ability icons, or an empty marker when there is none.
 * Refresh looks the guardian up by the squad's PlayerGuardianId and hands it to RefreshGuardian,
 * which toggles the empty state and fills the views. OnDeploy wires the select button, which
 * reports the guardian, squad and squad number through GuardianPanelOnClick. It also wires the
 * detail button, which opens an editable detail dialog. Both buttons read the fields stored by the
 * latest Refresh.
 */
using Gemini;
using Gemini.Party;
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;
using System.Linq;
using UniRx;
using System;

using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Ability;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using ServerProvider = GeServerAgent.ServerProvider;
using Gemini.Resource.Cache;

namespace Gemini.Party
{
    public class SquadGuardianPanel : DeployableComponentBase
    {
        [SerializeField]
        private GuardianIconListEditDialog guardianIconListEditDialogPrefab;
        [SerializeField]
        private Image guardianImage;
        [SerializeField]
        private Button selectGuardianButton;
        [SerializeField]
        private Button detailButton;
        [SerializeField]
        private Image battleAttributeImage;
        [SerializeField]
        private Image rarityImage;
        [SerializeField]
        private Text plusValueText;
        [SerializeField]
        private Text guardianNameText;
        [SerializeField]
        private Text skillNameText;
        [SerializeField]
        private Transform abilityEffectIconsRoot;
        [SerializeField]
        private GameObject guardianParamObjects;
        [SerializeField]
        private GameObject emptyImage;

        /// <summary>
        /// Null whenever the current squad has no guardian; _selectedSquad itself may also be null.
        /// </summary>
        private GuardianEntity _selectedGuardian;
        private SquadEntity _selectedSquad;
        /// <summary>
        /// Filled from _selectedSquad at click time, not during Refresh.
        /// </summary>
        private int squadNumber;
        public Action<GuardianEntity, SquadEntity, int> GuardianPanelOnClick;

        public override Task OnDeploy( IDeployerComponent deployer , LayoutOption layoutOption )
        {
            // 仕様未定のため暫定で非表示にしておく
            if ( rarityImage.gameObject.activeSelf )
            {
                rarityImage.gameObject.SetActive( false );
            }

            selectGuardianButton.OnClick( async _ =>
            {
                // The number is read when the button is clicked, so it follows whichever squad the
                // latest Refresh stored.
                squadNumber = _selectedSquad.SquadNumber;
                GuardianPanelOnClick?.Invoke( _selectedGuardian , _selectedSquad , squadNumber );
                return;
            } );
            detailButton.OnClick( async _ =>
            {
                // Reachable only while a guardian is shown, because ShowEmptyImage hides
                // detailButton in the empty state.
                SceneModel.View.ShowDialog( new DetailDialogArgs
                {
                    dataId = (long)_selectedGuardian.PlayerGuardianId,
                    dataType = DetailDataType.PlayerGuardian,
                    editable = true
                } );
            } );

            return Task.CompletedTask;
        }

        public void Refresh( SquadEntity squad )
        {
            _selectedSquad = squad;
            // A null squad or one without a PlayerGuardianId goes straight to the empty state
            // without a lookup.
            if ( null != squad && squad.PlayerGuardianId.HasValue )
            {
                var guardian = ServerProvider.Model.Guardian.GetGuardian( squad.PlayerGuardianId.Value );
                _selectedGuardian = guardian;
                RefreshGuardian( guardian );
            }
            else
            {
                _selectedGuardian = null;
                ShowEmptyImage( true );
            }
        }

        private void RefreshGuardian( GuardianEntity guardian )
        {
            // A lookup that returns null also ends in the empty state.
            if ( null == guardian )
            {
                ShowEmptyImage( true );
            }
            else
            {
                ShowEmptyImage( false );
            }
            if ( null != guardian )
            {
                GuardianStandTrimImageSetting.CreateInstance( guardian.IconResourceId ).LazyLoadTo( guardianImage , true );
                // A PlusValue of 3 gives "+3"; zero or less leaves the text empty.
                plusValueText.text = 0 < guardian.PlusValue.Value ? $"+{guardian.PlusValue.Value}" : string.Empty;
                guardianNameText.text = guardian.GuardianName;
                // Null-conditional, so a guardian without a BurstMedal sets null text instead of
                // throwing.
                skillNameText.text = guardian.BurstMedal?.Name;
                var battleAttributeName = IconSpriteName.Elemental.GetElementalTypeName( guardian.BattleAttribute );
                battleAttributeImage.sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.IconAtlas.GetSprite( battleAttributeName );
                // Flattens every spec of every ability into one list of icon ids, in ability order
                // and then spec order.
                var nameList =
                    guardian.Abilities.SelectMany( ab => ab.GetAllSpecs().Select( spec => spec.IconResourceId ) ).ToList();

                // Only the first eight ids get slots. Child images are reused by index, a new
                // child is appended when the index reaches childCount, and surplus children are
                // hidden. For example, 3 ids with 5 children show children 0 to 2 and hide 3 and
                // 4, while 10 ids show only the first 8.
                for ( var j = 0; j < 8; j++ )
                {
                    if ( j < nameList.Count )
                    {
                        var sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.AbilityIconAtlas.GetSprite( nameList[j] );

                        Image image = null;
                        if ( j >= abilityEffectIconsRoot.childCount )
                        {
                            // Slots are filled in order, so childCount equals j here and the new
                            // child ends up at index j.
                            var cloneUI = new GameObject( $"AbilityIcon_{j}" );
                            cloneUI.transform.SetParent( abilityEffectIconsRoot , false );
                            image = cloneUI.AddComponent<Image>();
                        }
                        else
                        {
                            image = abilityEffectIconsRoot.GetChild( j ).GetComponent<Image>();
                            image.gameObject.SetActive( true );
                        }
                        image.sprite = sprite;
                    }
                    else if ( j < abilityEffectIconsRoot.childCount )
                    {
                        abilityEffectIconsRoot.GetChild( j ).gameObject.SetActive( false );
                    }
                }
            }
        }

        /// <summary>
        /// Also clears guardianImage.sprite on every call, which is why RefreshGuardian calls it
        /// before starting the image load.
        /// </summary>
        private void ShowEmptyImage( bool show )
        {
            emptyImage.SetActive( show );
            guardianParamObjects.SetActive( !show );
            guardianImage.gameObject.SetActive( !show );
            guardianImage.sprite = null;
            detailButton.gameObject.SetActive( !show );
        }

        public override void OnUndeploy()
        {

        }
    }
}
