/*
 * Fills a unit detail panel with four foldable stat lists (HP, attack, defense, movement), each
 * showing a total in its header and, inside, one row that breaks the stat into base, temple,
 * friendship, status-raising and accessory parts. LoadAsync accepts only player-unit requests and
 * hands the unit to LoadUnitAsync. LoadUnitAsync may swap the unit for a friend-service copy,
 * builds the icon list, lists and rows on first use, applies their layout, then picks one of three
 * fill paths. Every path writes the four shared row fields through the Set*Parameter helpers and
 * computes its own header totals. OnDeploy rescales the panel for wide screens, and OnUndeploy
 * destroys the lists.
 */
using System.Linq;
using System.Threading.Tasks;

using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// Serves as the "more detail" page of a detail dialog through IDetailComponent. The dialog
    /// drives it through LoadAsync, SetVisible and SetEditable, and the deployer calls OnDeploy and
    /// OnUndeploy.
    /// </summary>
    public class UnitStatusMoreDetailComponent : DeployableComponentBase ,IDetailComponent
    {
        /*
        Unityエディタからunitdetailstatusmore.prefabへのコンポーネント追加はやめてください
        プレファブから直接使用しているコンポーネントがあるため、コンポーネントを追加すると
        参照がずれる可能性があります
         */
        private ParameterIconVerticalList _iconList;
        /// <summary>
        /// Assigned in the Unity inspector. It is used both as the object Deploy is called on and
        /// as the prefab Deploy instantiates.
        /// </summary>
        [SerializeField] private ParameterIconVerticalList parameterIconVerticalListPrefab;
        /// <summary>
        /// One detail row per stat. Each sits in the Content of its matching foldable list, and
        /// every Set*Parameter helper writes all four rows.
        /// </summary>
        private UnitParameterDetail hitPointParameter;
        private UnitParameterDetail attackParameter;
        private UnitParameterDetail defenseParameter;
        private UnitParameterDetail activityParameter;

        /// <summary>
        /// Created lazily in LoadUnitAsync only while null, so a list assigned from outside before
        /// the first load is used instead of a new instance. The header's right title holds the
        /// stat total.
        /// </summary>
        public FoldableList HitPointParameterList { get; set; }

        public FoldableList AttackParameterList { get; set; }

        public FoldableList DefenseParameterList { get; set; }

        public FoldableList ActivityParameterList { get; set; }


        /// <summary>
        /// Holds the unit last shown. This is set at the very end of LoadUnitAsync, after any
        /// friend-service replacement.
        /// </summary>
        private UnitEntity _currentUnit;
        /// <summary>
        /// Only PlayerUnit data is handled; any other data type leaves the panel unchanged.
        /// </summary>
        public async Task LoadAsync(DetailDialogArgs args)
        {
            // Any other DetailDataType skips the whole method, so the panel keeps whatever the
            // previous load put in it.
            var dataType = args.dataType;
            if (dataType == DetailDataType.PlayerUnit)
            {
                // The server model lookup by dataId happens only when args.unit is null.
                var unit = args.unit ?? GeServerAgent.ServerProvider.Model.Unit.GetUnit(args.dataId);//後者はテスト用
                // Awaited, so the Task from LoadAsync finishes only once every row and header has
                // been written.
                await this.LoadUnitAsync(unit);
            }
        }


        public async Task LoadUnitAsync(UnitEntity unit)
        {
            // A unit not owned by this player but carrying a player-unit id is replaced by that
            // player's copy from the friend service; the copy is used only when its UnitId is
            // positive, otherwise the unit passed in is kept. Both operands of the
            // non-short-circuit & are evaluated, so PlayerUnitId is read even for own units.
            if (!unit.IsPlayerOwnUnit & unit.PlayerUnitId.Value > 0)
            {
                // Awaited before any UI is built, so the panel is not created or filled until the
                // friend service answers.
                var playerUnit = await FriendService.Instance.GetPlayerUnit(unit.PlayerUnitId.Value);
                if (playerUnit.UnitId.Value > 0)
                {
                    unit = playerUnit;
                }
            }

            // The icon list, the four foldable lists and the four detail rows are created once and
            // reused on later loads; each ?? only instantiates when the field is still null, so
            // calling LoadUnitAsync again for another unit rewrites values instead of stacking new
            // rows.
            if (this._iconList == null)
            {
                // These layout values are used only when the icon list is first deployed. Later
                // loads keep the list and its layout as they are.
                var iconLayout = new ListLayoutOption()
                {
                    Width = 753,
                    MarginLeft = 181,
                    MarginTop = 180,
                    MarginBottom = 130,
                    SpacingScrollbarForSide = 12
                };
                // Deploy receives this component as the deployer and the layout above. The awaited
                // result is kept so later loads skip this block.
                _iconList = await parameterIconVerticalListPrefab.Deploy<ParameterIconVerticalList>(parameterIconVerticalListPrefab, this, iconLayout);
                // Turns off the icon list's empty text. What this list shows are the foldable
                // lists instantiated into its ScrollRectContent below.
                this._iconList.ActivateEmptyText(false);
            }
            // Lists are parented to the scroll content in this order, which fixes the on-screen
            // order HP, attack, defense, movement.
            HitPointParameterList = HitPointParameterList ?? Instantiate(SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.FoldableList, this._iconList.ScrollRectContent);
            // Each list is a new instance of the shared FoldableList prefab from
            // CommonComponentPrefabCache. The cache singleton must be ready before the first load.
            AttackParameterList = AttackParameterList ?? Instantiate(SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.FoldableList, this._iconList.ScrollRectContent);
            DefenseParameterList = DefenseParameterList ?? Instantiate(SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.FoldableList, this._iconList.ScrollRectContent);
            ActivityParameterList = ActivityParameterList ?? Instantiate(SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.FoldableList, this._iconList.ScrollRectContent);

            // Each detail row must be created after its foldable list, because it is parented to
            // that list's Content.
            hitPointParameter = hitPointParameter ?? Instantiate(SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.UnitParameterDetail, this.HitPointParameterList.Content);
            // Uses the shared UnitParameterDetail prefab, parented to the list created above for
            // the same stat.
            attackParameter = attackParameter ?? Instantiate(SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.UnitParameterDetail, this.AttackParameterList.Content);
            defenseParameter = defenseParameter ?? Instantiate(SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.UnitParameterDetail, this.DefenseParameterList.Content);
            activityParameter = activityParameter ?? Instantiate(SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.UnitParameterDetail, this.ActivityParameterList.Content);

            // Layout runs on every load, after all lists exist; ParameterListLayoutSetting only
            // toggles the title view when it is not already left-and-right, so repeating it keeps
            // the same view.
            LayoutSetting();
            // Three display paths: the player's own unit gets the full breakdown from local
            // services, a guest gets the breakdown built from the host's temple data, and any
            // other unit shows base values only.
            if (unit.IsPlayerOwnUnit)
            {
                // Synchronous path. Everything it needs comes from local services and the unit
                // itself.
                this.SetParameters(unit);
            }
            else if (unit.Owner == UnitConfig.UnitOwner.Guest)
            {
                // This is the only fill path that awaits, because it fetches the host player's
                // temple list before writing anything.
                await this.SetParametersForGust(unit);
            }
            else
            {
                // Used for units that are neither the player's own nor guests. It shows base
                // values and clears the accessory labels.
                this.SetParametersForDefault(unit);
            }

            // Stored only after the parameters are set, so it names the unit actually shown, which
            // may be the friend-service copy rather than the argument.
            this._currentUnit = unit;
        }


        /// <summary>
        /// Writes only the base column, as plain numbers without a "+" sign. Every fill path calls
        /// this first.
        /// </summary>
        private void SetBaseParameter(UnitEntity unit)
        {
            // Each Get*BaseParameter value comes from the unit itself. SetParametersForDefault
            // reads the same four methods again for its header totals.
            this.hitPointParameter.BaseParameter = unit.GetHitPointBaseParameter().ToString();
            this.attackParameter.BaseParameter = unit.GetAttackBaseParameter().ToString();
            this.defenseParameter.BaseParameter = unit.GetDefenseBaseParameter().ToString();
            this.activityParameter.BaseParameter = unit.GetActivityBaseParameter().ToString();
        }
        /// <summary>拠点能力値詳細</summary>
        private void SetTempleParameter(int templeLevel, UnitPlusValueEntity plusParameter)
        {
            // Each bonus is shown with a leading "+", so a HitPointPlus of 150 displays "+150".
            // The label gets the temple level, so a level of 3 gives "神殿(Lv3)" on all four rows.
            this.hitPointParameter.ParameterFromFacility = "+" + plusParameter.HitPointPlus;
            this.hitPointParameter.TempleDetailText = string.Format("神殿(Lv{0})", templeLevel);
            this.attackParameter.ParameterFromFacility = "+" + plusParameter.AttackPlus;
            this.attackParameter.TempleDetailText = string.Format("神殿(Lv{0})", templeLevel);
            this.defenseParameter.ParameterFromFacility = "+" + plusParameter.DefensePlus;
            this.defenseParameter.TempleDetailText = string.Format("神殿(Lv{0})", templeLevel);
            this.activityParameter.ParameterFromFacility = "+" + plusParameter.ActivityPlus;
            this.activityParameter.TempleDetailText = string.Format("神殿(Lv{0})", templeLevel);
        }
        /// <summary>親愛度能力値詳細</summary>
        private void SetFriendshipParameter(int friendshipPercent, UnitPlusValueEntity plusParameter)
        {
            // Same pattern as the temple column, but the label holds the friendship percent, so 40
            // gives "親愛度(40%)". The same text goes on every row.
            this.hitPointParameter.ParameterFromFriendship = "+" + plusParameter.HitPointPlus;
            this.hitPointParameter.FriendshipDetailText = string.Format("親愛度({0}%)", friendshipPercent);
            this.attackParameter.ParameterFromFriendship = "+" + plusParameter.AttackPlus;
            this.attackParameter.FriendshipDetailText = string.Format("親愛度({0}%)", friendshipPercent);
            this.defenseParameter.ParameterFromFriendship = "+" + plusParameter.DefensePlus;
            this.defenseParameter.FriendshipDetailText = string.Format("親愛度({0}%)", friendshipPercent);
            this.activityParameter.ParameterFromFriendship = "+" + plusParameter.ActivityPlus;
            this.activityParameter.FriendshipDetailText = string.Format("親愛度({0}%)", friendshipPercent);
        }
        /// <summary>成長能力値詳細</summary>
        private void SetStatusRaisingParameter(UnitEntity.StatusRaisingEntity statusRaising)
        {
            // The status-raising column gets values only. No label text is set for it.
            this.hitPointParameter.ParameterFromStatusRaising = "+" + statusRaising.HitPointPlus;
            this.attackParameter.ParameterFromStatusRaising = "+" + statusRaising.AttackPlus;
            this.defenseParameter.ParameterFromStatusRaising = "+" + statusRaising.DefensePlus;
            this.activityParameter.ParameterFromStatusRaising = "+" + statusRaising.ActivityPlus;
        }
        /// <summary>装飾品能力値詳細を表示</summary>
        private void SetAccessoryParameter(
                                    GeServerAgent.Model.Entity.ViewModel.Accessory.AccessoryEntity necklace,
                                    GeServerAgent.Model.Entity.ViewModel.Accessory.AccessoryEntity bracelet,
                                    GeServerAgent.Model.Entity.ViewModel.Accessory.AccessoryEntity earring ,
                                    GeServerAgent.Model.Entity.ViewModel.Accessory.AccessoryEntity ring,
                                    GeServerAgent.Model.Entity.ViewModel.Accessory.AccessoryEntity hairOrnament,
                                    GeServerAgent.Model.Entity.ViewModel.Accessory.AccessoryEntity weapon
            )
        {
            // Every row's value and label is cleared first, so when the panel is reused for
            // another unit, an empty slot does not show the earlier unit's accessory.
            foreach (UnitParameterDetail parameter in new[] { hitPointParameter, attackParameter, defenseParameter, activityParameter })
            {
                // In each chained assignment the empty string goes into the detail text first,
                // then that result into the value field, so both end up empty.
                parameter.ParameterFromAccessoryNecklace = parameter.AccessoryNecklaceDetailText = string.Empty;
                parameter.ParameterFromAccessoryBracelet = parameter.AccessoryBraceletDetailText = string.Empty;
                parameter.ParameterFromAccessoryEarring = parameter.AccessoryEarringDetailText = string.Empty;
                parameter.ParameterFromAccessoryRing = parameter.AccessoryRingDetailText = string.Empty;
                parameter.ParameterFromAccessoryHeadOrnament = parameter.AccessoryHeadOrnamentDetailText = string.Empty;
                parameter.ParameterFromWeapon = parameter.weaponDetailText = string.Empty;
            }

            // Each slot is checked on its own. A null slot keeps the empty values set by the loop
            // above.
            if (necklace != null)
            {
                // One accessory feeds all four rows, one stat per row: its HitPoint goes to the HP
                // row, its Attack to the attack row, and so on.
                this.hitPointParameter.ParameterFromAccessoryNecklace = "+" + necklace.HitPoint;
                this.attackParameter.ParameterFromAccessoryNecklace = "+" + necklace.Attack;
                this.defenseParameter.ParameterFromAccessoryNecklace = "+" + necklace.Defense;
                this.activityParameter.ParameterFromAccessoryNecklace = "+" + necklace.Activity;

                // The label joins the slot name with the accessory's GetName result in
                // parentheses. It is built once per row, so GetName runs four times.
                this.hitPointParameter.AccessoryNecklaceDetailText = "ネックレス(" + necklace.GetName() + ")";
                this.attackParameter.AccessoryNecklaceDetailText = "ネックレス(" + necklace.GetName() + ")";
                this.defenseParameter.AccessoryNecklaceDetailText = "ネックレス(" + necklace.GetName() + ")";
                this.activityParameter.AccessoryNecklaceDetailText = "ネックレス(" + necklace.GetName() + ")";
            }

            if (bracelet != null)
            {
                this.hitPointParameter.ParameterFromAccessoryBracelet = "+" + bracelet.HitPoint;
                this.attackParameter.ParameterFromAccessoryBracelet = "+" + bracelet.Attack;
                this.defenseParameter.ParameterFromAccessoryBracelet = "+" + bracelet.Defense;
                this.activityParameter.ParameterFromAccessoryBracelet = "+" + bracelet.Activity;

                // Same slot pattern as the necklace: four values, then four identical labels.
                this.hitPointParameter.AccessoryBraceletDetailText = "ブレスレット(" + bracelet.GetName() + ")";
                this.attackParameter.AccessoryBraceletDetailText = "ブレスレット(" + bracelet.GetName() + ")";
                this.defenseParameter.AccessoryBraceletDetailText = "ブレスレット(" + bracelet.GetName() + ")";
                this.activityParameter.AccessoryBraceletDetailText = "ブレスレット(" + bracelet.GetName() + ")";
            }

            if (earring != null)
            {
                this.hitPointParameter.ParameterFromAccessoryEarring = "+" + earring.HitPoint;
                this.attackParameter.ParameterFromAccessoryEarring = "+" + earring.Attack;
                this.defenseParameter.ParameterFromAccessoryEarring = "+" + earring.Defense;
                this.activityParameter.ParameterFromAccessoryEarring = "+" + earring.Activity;

                this.hitPointParameter.AccessoryEarringDetailText = "イヤリング(" + earring.GetName() + ")";
                this.attackParameter.AccessoryEarringDetailText = "イヤリング(" + earring.GetName() + ")";
                this.defenseParameter.AccessoryEarringDetailText = "イヤリング(" + earring.GetName() + ")";
                this.activityParameter.AccessoryEarringDetailText = "イヤリング(" + earring.GetName() + ")";
            }

            if (ring != null)
            {
                this.hitPointParameter.ParameterFromAccessoryRing = "+" + ring.HitPoint;
                this.attackParameter.ParameterFromAccessoryRing = "+" + ring.Attack;
                this.defenseParameter.ParameterFromAccessoryRing = "+" + ring.Defense;
                this.activityParameter.ParameterFromAccessoryRing = "+" + ring.Activity;

                // The ring slot is filled the same way as the others. Only the slot label text
                // differs.
                this.hitPointParameter.AccessoryRingDetailText = "リング(" + ring.GetName() + ")";
                this.attackParameter.AccessoryRingDetailText = "リング(" + ring.GetName() + ")";
                this.defenseParameter.AccessoryRingDetailText = "リング(" + ring.GetName() + ")";
                this.activityParameter.AccessoryRingDetailText = "リング(" + ring.GetName() + ")";
            }

            if (hairOrnament != null)
            {
                this.hitPointParameter.ParameterFromAccessoryHeadOrnament = "+" + hairOrnament.HitPoint;
                this.attackParameter.ParameterFromAccessoryHeadOrnament = "+" + hairOrnament.Attack;
                this.defenseParameter.ParameterFromAccessoryHeadOrnament = "+" + hairOrnament.Defense;
                this.activityParameter.ParameterFromAccessoryHeadOrnament = "+" + hairOrnament.Activity;

                // The HairOrnament accessory type is written to the fields named HeadOrnament on
                // the rows.
                this.hitPointParameter.AccessoryHeadOrnamentDetailText = "髪飾り(" + hairOrnament.GetName() + ")";
                this.attackParameter.AccessoryHeadOrnamentDetailText = "髪飾り(" + hairOrnament.GetName() + ")";
                this.defenseParameter.AccessoryHeadOrnamentDetailText = "髪飾り(" + hairOrnament.GetName() + ")";
                this.activityParameter.AccessoryHeadOrnamentDetailText = "髪飾り(" + hairOrnament.GetName() + ")";
            }

            if (weapon != null)
            {
                this.hitPointParameter.ParameterFromWeapon = "+" + weapon.HitPoint;
                this.attackParameter.ParameterFromWeapon = "+" + weapon.Attack;
                this.defenseParameter.ParameterFromWeapon = "+" + weapon.Defense;
                this.activityParameter.ParameterFromWeapon = "+" + weapon.Activity;

                // The weapon label goes to weaponDetailText, the member name as
                // UnitParameterDetail spells it.
                this.hitPointParameter.weaponDetailText = "武器(" + weapon.GetName() + ")";
                this.attackParameter.weaponDetailText = "武器(" + weapon.GetName() + ")";
                this.defenseParameter.weaponDetailText = "武器(" + weapon.GetName() + ")";
                this.activityParameter.weaponDetailText = "武器(" + weapon.GetName() + ")";
            }
        }

        /// <summary>
        /// 能力値詳細を表示
        /// </summary>
        private void SetParameters(UnitEntity unit)
        {
            // Own units use the current player's temple level and the bonus values held by
            // UnitService, so no server call is needed here.
            int templeLevel = HeadQuarterService.Instance.GetTempleLevel();

            // Both bonus lookups are keyed by UnitId.Value and return a UnitPlusValueEntity with
            // one field per stat.
            var plusParameterFromTemple = UnitService.Instance.GetUnitPlusValueFromFacility(unit.UnitId.Value);
            // This overload takes only the id, so UnitService works out the friendship bonus
            // itself. The guest path passes the unit's Friendship value instead.
            var plusParameterFromFriendship = UnitService.Instance.GetUnitPlusValueFromFriendship(unit.UnitId.Value);

            //基礎能力値を算出
            this.SetBaseParameter(unit);
            //拠点能力値詳細を算出
            this.SetTempleParameter(templeLevel, plusParameterFromTemple);
            //親愛度能力値詳細を算出
            this.SetFriendshipParameter(unit.FriendshipPercent, plusParameterFromFriendship);
            //成長能力値詳細を算出
            this.SetStatusRaisingParameter(unit.statusRaising);

            // The total shown on the right is the unit's stat plus its PlusValue, for example
            // HitPoint 1200 with HitPointPlus 150 shows 1350; accessory values are not added
            // separately here.
            int unitHp = ((int)unit.HitPoint + unit.PlusValue.HitPointPlus);
            // string.Format with "{0}" turns the int into a string, and SetRightTitle puts it in
            // the list header beside the left title from LayoutSetting.
            HitPointParameterList.SetRightTitle(string.Format("{0}", unitHp));
            int unitAttack = ((int)unit.Attack + unit.PlusValue.AttackPlus);
            AttackParameterList.SetRightTitle(string.Format("{0}", unitAttack));
            int unitDefense = ((int)unit.Defense + unit.PlusValue.DefensePlus);
            DefenseParameterList.SetRightTitle(string.Format("{0}", unitDefense));
            int unitActivity = ((int)unit.Activity + unit.PlusValue.ActivityPlus);
            ActivityParameterList.SetRightTitle(string.Format("{0}", unitActivity));

            // All six slots start as null, so any slot with no matching accessory in
            // unit.Accessories reaches SetAccessoryParameter as null and is shown empty.
            GeServerAgent.Model.Entity.ViewModel.Accessory.AccessoryEntity necklace = null, bracelet = null, earring = null, ring = null,
                hairOrnament = null, weapon = null;

            // If two accessories share a type, the later one in the list wins. Types not listed in
            // the switch are ignored.
            foreach (var accessory in unit.Accessories)
            {
                // Each accessory is sorted into a slot by AccessoryType. Values outside the six
                // cases match nothing and leave every slot unchanged.
                switch (accessory.AccessoryType)
                {
                    case AccessoryType.Earring: earring = accessory; break;
                    case AccessoryType.Bracelet: bracelet = accessory; break;
                    case AccessoryType.Ring: ring = accessory; break;
                    case AccessoryType.Necklace: necklace = accessory; break;
                    case AccessoryType.HairOrnament: hairOrnament = accessory; break;
                    case AccessoryType.Weapon: weapon = accessory; break;
                }
            }

            // Runs after the header totals, so the accessory rows are written last. Accessory
            // values go only to the rows here, never to the totals.
            SetAccessoryParameter(necklace, bracelet, earring, ring, hairOrnament, weapon);
        }

        /// <summary>
        /// ゲスト用
        /// </summary>
        private async Task SetParametersForGust(UnitEntity unit)
        {
            //読み込み
            var templeListFromHost = await HeadQuarterService.Instance.GetTempleList(unit.PlayerId.Value);
            //神殿レベルは拠点リストから取得
            int templeLevel = templeListFromHost.First().FacilityLevel;
            // The temple bonus is computed from the host's temple list passed in, not from local
            // facilities. The level on the line above is read from the first list entry, and
            // Enumerable.First throws InvalidOperationException if that list is empty.
            var plusParameterFromTemple = UnitService.Instance.GetUnitPlusValueFromTempleList(unit.UnitId.Value, templeListFromHost);
            // Friendship is taken from the unit's own Friendship value rather than the local
            // player's record.
            var plusParameterFromFriendship = UnitService.Instance.GetUnitPlusValueFromFriendship(unit.UnitId.Value, unit.Friendship);//親愛度は渡される引数から取る

            //キャラの基礎能力値
            this.SetBaseParameter(unit);
            //神殿ブーストの能力値
            this.SetTempleParameter(templeLevel, plusParameterFromTemple);
            //親愛度ブーストの能力値
            this.SetFriendshipParameter(unit.FriendshipPercent, plusParameterFromFriendship);
            //成長ブーストの能力値
            this.SetStatusRaisingParameter(unit.statusRaising);
            //装飾品の能力値
            GeServerAgent.Model.Entity.ViewModel.Accessory.AccessoryEntity necklace = null, bracelet = null, earring = null, ring = null,
                hairOrnament = null, weapon = null;

            // Same slot mapping as in SetParameters. When two accessories share a type, the later
            // one in unit.Accessories wins.
            foreach (var accessory in unit.Accessories)
            {
                switch (accessory.AccessoryType)
                {
                    case AccessoryType.Earring:
                        earring = accessory; break;
                    case AccessoryType.Bracelet:
                        bracelet = accessory; break;
                    case AccessoryType.Ring:
                        ring = accessory; break;
                    case AccessoryType.Necklace:
                        necklace = accessory; break;
                    case AccessoryType.HairOrnament:
                        hairOrnament = accessory; break;
                    case AccessoryType.Weapon:
                        weapon = accessory; break;
                }
            }
            // The rows are filled before the totals are computed. The totals below reuse the same
            // slot variables.
            SetAccessoryParameter(necklace, bracelet, earring, ring, hairOrnament, weapon);

            //以下合計パラメータ

            int sumHitPoint = unit.HitPoint.Value;
            // The guest total is built by hand: the unit's stat, plus the temple and friendship
            // bonuses, plus each present accessory. For example, HP 1000, temple +100, friendship
            // +50 and a necklace +30 give 1180.
            var sumAttack = unit.Attack;
            var sumDefense = unit.Defense;
            var sumActivity = unit.Activity;

            //神殿ブースト加算
            sumHitPoint += plusParameterFromTemple.HitPointPlus;
            // Adds the same temple bonus values that SetTempleParameter shows in the rows, so the
            // header agrees with that column.
            sumAttack += plusParameterFromTemple.AttackPlus;
            sumDefense += plusParameterFromTemple.DefensePlus;
            sumActivity += plusParameterFromTemple.ActivityPlus;
            //親愛度ブースト加算
            sumHitPoint += plusParameterFromFriendship.HitPointPlus;
            // Adds the same friendship bonus object passed to SetFriendshipParameter above.
            sumAttack += plusParameterFromFriendship.AttackPlus;
            sumDefense += plusParameterFromFriendship.DefensePlus;
            sumActivity += plusParameterFromFriendship.ActivityPlus;

            //ネックレスブースト加算
            if (necklace != null)
            {
                // Accessory stats are read with .Value. A slot left null by the switch adds
                // nothing to any total.
                sumHitPoint += necklace.HitPoint.Value;
                sumAttack += necklace.Attack.Value;
                sumDefense += necklace.Defense.Value;
                sumActivity += necklace.Activity.Value;
            }

            //ブレスレットブースト加算
            if (bracelet != null)
            {
                sumHitPoint += bracelet.HitPoint.Value;
                sumAttack += bracelet.Attack.Value;
                sumDefense += bracelet.Defense.Value;
                sumActivity += bracelet.Activity.Value;
            }

            //イヤリングブースト加算
            if (earring != null)
            {
                sumHitPoint += earring.HitPoint.Value;
                sumAttack += earring.Attack.Value;
                sumDefense += earring.Defense.Value;
                sumActivity += earring.Activity.Value;
            }

            //リングブースト加算
            if (ring != null)
            {
                sumHitPoint += ring.HitPoint.Value;
                sumAttack += ring.Attack.Value;
                sumDefense += ring.Defense.Value;
                sumActivity += ring.Activity.Value;
            }

            //髪飾りブースト加算
            if (hairOrnament != null)
            {
                sumHitPoint += hairOrnament.HitPoint.Value;
                sumAttack += hairOrnament.Attack.Value;
                sumDefense += hairOrnament.Defense.Value;
                sumActivity += hairOrnament.Activity.Value;
            }

            //武器ブースト加算
            if (weapon != null)
            {
                sumHitPoint += weapon.HitPoint.Value;
                sumAttack += weapon.Attack.Value;
                sumDefense += weapon.Defense.Value;
                sumActivity += weapon.Activity.Value;
            }


            // Overwrites whatever header total a previous load left, since the lists are reused
            // across loads.
            HitPointParameterList.SetRightTitle(string.Format("{0}", sumHitPoint));
            AttackParameterList.SetRightTitle(string.Format("{0}", sumAttack));
            DefenseParameterList.SetRightTitle(string.Format("{0}", sumDefense));
            ActivityParameterList.SetRightTitle(string.Format("{0}", sumActivity));
        }


        /// <summary>
        /// デフォルト用
        /// </summary>
        private void SetParametersForDefault(UnitEntity unit)
        {
            // Only the base column and the accessory column are written here.
            // SetAccessoryParameter with six nulls takes its clearing loop and nothing else.
            this.SetBaseParameter(unit);
            this.SetAccessoryParameter(null, null, null, null, null, null);

            // The header total equals the base value, so a base attack of 300 shows 300 both in
            // the row and in the header.
            int hp = unit.GetHitPointBaseParameter();
            HitPointParameterList.SetRightTitle(string.Format("{0}", hp));
            int attack = unit.GetAttackBaseParameter();
            AttackParameterList.SetRightTitle(string.Format("{0}", attack));
            int defense = unit.GetDefenseBaseParameter();
            DefenseParameterList.SetRightTitle(string.Format("{0}", defense));
            int activity = unit.GetActivityBaseParameter();
            ActivityParameterList.SetRightTitle(string.Format("{0}", activity));
        }


        /// <summary>
        /// Sets up all four lists the same way. Only the left title text differs: HP, attack,
        /// defense, movement.
        /// </summary>
        private void LayoutSetting()
        {
            ParameterListLayoutSetting(HitPointParameterList, "Ｈ　Ｐ");
            ParameterListLayoutSetting(AttackParameterList, "攻撃力");
            ParameterListLayoutSetting(DefenseParameterList, "防御力");
            ParameterListLayoutSetting(ActivityParameterList, "移動力");

        }

        /// <summary>
        /// Called on every load, for lists that were either just created or reused. Each step has
        /// to give the same result when repeated.
        /// </summary>
        private void ParameterListLayoutSetting(FoldableList parameterList, string leftTitleText)
        {
            // Content is offset inward from the list's edges; together with the 730x73 toggle size
            // these numbers match the 753-wide icon list layout set in LoadUnitAsync.
            parameterList.OnFoldedStartSetting();
            // Content's transform is taken as a RectTransform so its edge offsets can be set.
            RectTransform contentRect = parameterList.Content.transform as RectTransform;
            // offsetMin puts the left edge 49 units left of its anchor and offsetMax puts the
            // right edge 430 units left of its anchor. Both vertical offsets are 0, so the top and
            // bottom stay on their anchors.
            contentRect.offsetMin = new Vector2(-49, 0f);
            contentRect.offsetMax = new Vector2(-430, 0f);
            // The toggle is the list's header bar. It is sized to 730 by 73, with its text at font
            // size 20.
            parameterList.SetToggleSize(new Vector2(730f, 73f));
            parameterList.SetToggleTextFontSize(20);
            // ChangeTitleView switches the view, so it is called only when the left-and-right view
            // is not already active. Calling it on every load would flip the view back and forth.
            if(parameterList.IsLeftAndRightTitleView() == false)
            {
                parameterList.ChangeTitleView();
            }
            // The left title is set after the view check, so the label lands in the left-and-right
            // header that SetRightTitle also writes to.
            parameterList.SetLeftTitle(leftTitleText);
        }

        /// <summary>
        /// On screens wider than the default aspect the panel is scaled and nudged 14 units left;
        /// other screens keep the prefab's transform.
        /// </summary>
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Screens that fail this aspect check keep the prefab's own scale and position.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                // The scale comes from the shared ScreenUtil constant, and the -14 offset is
                // applied to the left-bottom corner through ScreenUtil.SetPosition.
                this.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                ScreenUtil.SetPosition(gameObject, offsetLeftBottom: new Vector2(-14, 0f));
            }
            // Nothing here is asynchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only the four foldable lists are destroyed; the fields keep their references, so a later
        /// LoadUnitAsync sees non-null values and will not recreate them.
        /// </summary>
        public override void OnUndeploy()
        {
            // Unity's Destroy takes effect at the end of the current frame, not at once, so the
            // lists can still be reached for the rest of this frame.
            Destroy(this.HitPointParameterList);
            Destroy(this.AttackParameterList);
            Destroy(this.DefenseParameterList);
            Destroy(this.ActivityParameterList);
        }

        /// <summary>
        /// Part of IDetailComponent. It switches the whole GameObject, so every child list and row
        /// is hidden or shown with it.
        /// </summary>
        public void SetVisible(bool visible)
        {
            // Deactivating the GameObject also stops Unity's per-frame callbacks on this component
            // and its children until it is shown again.
            this.gameObject.SetActive(visible);
        }

        /// <summary>
        /// Editing has no effect on this panel.
        /// </summary>
        public void SetEditable(bool editable)
        {
        }

    }
}
