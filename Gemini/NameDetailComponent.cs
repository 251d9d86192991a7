/*
 * Header of a unit detail view. It shows the name, element and rarity icons, plus lock,
 * evolution-SD and favourite controls for units the player owns. LoadAsync handles only the
 * PlayerUnit data type: it resolves the unit, stores the lock and SD callbacks, and hands off to
 * LoadUnitAsync. LoadUnitAsync clears and rebinds its listeners, so reloading the same instance
 * does not stack handlers. The favourite button deploys a FavouriteUnitChangeComponent once under
 * the parent deployer and reinitialises it on every press. ChangedClose is passed as the callback
 * that refreshes the favourite marker. DetailUnit is set at the end of LoadUnitAsync and read
 * later by ChangedClose.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;
using static GeServerAgent.ServerProvider;

namespace Gemini
{
    public class NameDetailComponent : DeployableComponentBase, IDetailComponent
    {
        [SerializeField] private Text nameText;
        [SerializeField] private Image elementalIcon;
        [SerializeField] private Image rarityIcon;
        [SerializeField] private Button favoriteButton;
        [SerializeField] private Image favoriteButtonOnImage;
        [SerializeField] private Toggle lockToggle;
        
        /// <summary>進化SD表示変更</summary>
        [SerializeField] private Toggle SDImageChangeToggle;
        
        /// <summary>
        /// Unit from the last LoadUnitAsync; ChangedClose reads its VariationNumber.
        /// </summary>
        private GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity DetailUnit;
        
        /// <summary> お気に入りユニット変更ベースページ</summary>
        [SerializeField] private FavouriteUnitChangeComponent favouriteUnitChangeComponentPrefab;
        /// <summary> お気に入りユニット変更ベースページ インスタンス </summary>
        private FavouriteUnitChangeComponent _favouriteUnitChangeComponent = null;
        
        /// <summary>
        /// Set only in LoadAsync, so a direct LoadUnitAsync call keeps whatever callbacks were
        /// stored earlier.
        /// </summary>
        private Action<GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity> _lockClickCollback;
        private Action<GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity> _changeSDImageClickCollback;

        public async Task LoadAsync(DetailDialogArgs args)
        {
            switch (args.dataType)
            {
                case DetailDataType.PlayerUnit:
                {
                    // A unit passed in args is used before a lookup by dataId. Other data types
                    // leave the component unchanged.
                    var unit = args.unit ?? GeServerAgent.ServerProvider.Model.Unit.GetUnit(args.dataId);
                    _lockClickCollback = args.lockClickCollback;
                    _changeSDImageClickCollback = args.changeSDImageClickCollback;
                    await LoadUnitAsync(unit);
                    break;
                }
            }
        }

        public Task LoadUnitAsync(GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity unit)
        {
            nameText.text = unit.UnitName;
            elementalIcon.sprite = unit.BattleAttribute.GetIcon();
            rarityIcon.sprite = unit.Rarity.GetIcon(unit.IsBurstLevelMax);
            rarityIcon.SetNativeSize();

            if (unit.IsPlayerOwnUnit)
            {
                // Earlier handlers are removed because LoadUnitAsync can run again on this
                // instance with another unit.
                lockToggle.onValueChanged.RemoveAllListeners();
                lockToggle.onValueChanged.AddListener(async (locked) =>
                {
                    if (locked)
                    {
                        await UnitService.Instance.LockUnit(unit.PlayerUnitId);
                    }
                    else
                    {
                        await UnitService.Instance.UnlockUnit(unit.PlayerUnitId);
                    }
                    // The unit is read again after the server call so the callback gets the
                    // updated lock state, not the captured entity.
                    var updatedUnit = UnitService.Instance.GetUnit(unit.PlayerUnitId);
                    _lockClickCollback?.Invoke(updatedUnit);
                });
                lockToggle.isOn = unit.IsLock;
                
                // 進化SD表示
                SetSDImageChangeToggle(unit);

                // お気に入りボタン
                var isFavorite = false;
                var favorite = false;
                var favoriteUnit = GeServerAgent.ServerProvider.Model.Unit.GetFavoriteUnit();
                // Matching is by UnitId value, so a unit counts as favourite when its UnitId
                // equals the favourite's.
                isFavorite = (unit.UnitId.Value == favoriteUnit.UnitId.Value);

                // Enabled when the unit is not the favourite, or when it is the favourite and has
                // a variation above zero. For example, the favourite with VariationNumber 0 gives
                // a disabled button.
                favorite = false == isFavorite ? true : (unit.VariationNumber > 0);
                
                favoriteButton.interactable = favorite;
                favoriteButtonOnImage.gameObject.SetActive(isFavorite);
                // お気に入りボタンを押下
                favoriteButton.onClick.RemoveAllListeners();
                if (favorite)
                {
                    // Wired only when the button is interactable. A later reload removes a
                    // handler added earlier.
                    favoriteButton.OnClick(
                    async (_) => 
                    {
                        // The change dialog is deployed on the first press and kept; later presses
                        // reuse it.
                        if (null == _favouriteUnitChangeComponent)
                        {
                            // 親Componentを取得
                            var parent = transform.parent.GetComponent<IDeployerComponent>();
                            // componentの動的生成、Initialize
                            var favouriteUnitChangeComponent = await favouriteUnitChangeComponentPrefab.Deploy(favouriteUnitChangeComponentPrefab, parent, new LayoutOption());
                            _favouriteUnitChangeComponent = favouriteUnitChangeComponent;
                        }
                        
                        _favouriteUnitChangeComponent.gameObject.SetActive(true);
                        // The current favourite is read at press time, so after a change the
                        // before side shows the new favourite.
                        var befUnit = GeServerAgent.ServerProvider.Model.Unit.GetFavoriteUnit();
                        // No onChange hook is passed, so ChangedClose receives null and does not
                        // use its argument.
                        _favouriteUnitChangeComponent.Initialize(befUnit, unit, ChangedClose);
                    }
                    );
                }
            }
            else
            {
                // Non-owned units hide the SD toggle. No lock or favourite handlers are added for
                // them in this call.
                SDImageChangeToggle.gameObject.SetActive(false);
            }

            DetailUnit = unit;
            return Task.CompletedTask;
        }

        private void SetSDImageChangeToggle(GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity unit)
        {
            // 4回目以上の覚醒をなさっていない場合は進化SD表示ボタンを表示しない
            SDImageChangeToggle.gameObject.SetActive(UnitService.EvolutionUncapCount <= unit.UncapCount);
            
            SDImageChangeToggle.onValueChanged.RemoveAllListeners();
            SDImageChangeToggle.onValueChanged.AddListener(
                    async (isOn) =>
                    {
                        // The view block is held on from before the server update until the
                        // callback has run.
                        this.SceneModel.View.NonAnimationBlock = true;
                        await UnitService.Instance.ChangeEvolutionSDDisplay(unit, isOn);
                        var updatedUnit = UnitService.Instance.GetUnit(unit.PlayerUnitId);
                        _changeSDImageClickCollback?.Invoke(updatedUnit);
                        this.SceneModel.View.NonAnimationBlock = false;
                    }
                );
            SDImageChangeToggle.isOn = unit.IsUnevolutionSDDisplay;
        }
        
        /// <summary>
        /// Runs after a successful change: this unit is marked as favourite. The button stays
        /// enabled only if the unit has a variation above zero, the same rule LoadUnitAsync applies
        /// to the favourite.
        /// </summary>
        public void ChangedClose(HomeUnitEntity homeUnitInfo)
        {
            favoriteButtonOnImage.gameObject.SetActive(true);
            favoriteButton.interactable = DetailUnit.VariationNumber > 0;
        }

        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }

        /// <summary>
        /// Only the lock toggle and favourite button follow editability; the SD toggle is left as
        /// it is.
        /// </summary>
        public void SetEditable(bool editable)
        {
            lockToggle.gameObject.SetActive(editable);
            favoriteButton.gameObject.SetActive(editable);
        }
        
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // On screens wider than the default, the header is scaled and shifted 14 units left.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                ScreenUtil.SetPosition(this.gameObject, null, new Vector2(-14, 0));
            }
            
            return Task.CompletedTask;
        }
        
        public override void OnUndeploy()
        {
        }
    }
}
