/*
 * Builds and runs a dialog where the player picks a profile title from a plate image, three word
 * slots and a text colour, then reports the choice back through a callback. OnPanelDeploy loads
 * the plate atlas and fills the colour tables. It also fetches the player's plates and words from
 * ProfileService, sorts the words into three slot lists and sets up the sort/filter component.
 * Initialize then copies the current selection from the show parameters and builds the icon grid.
 * Every tab switch, sort or colour change rebuilds the grid through InstantiateDegreeIcon. The OK
 * button passes the selection fields on only if some click set isChangeDegree.
 */
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Profile;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;
using System.Threading.Tasks;

namespace Gemini
{
    public class DegreeSettingDialogPanel : DialogPanelBase<DegreeSettingDialog, DegreeSettingDialog.ShowParameterType>
    {
        public override bool UseDialogFrame
        {
            get { return true; }
        }

        [SerializeField] private SpriteAtlasSetting plateSampleAtlasSetting;
        [SerializeField] private Button okButton;
        [SerializeField] private Button cancelButton;
        [SerializeField] private GridLayoutGroup displayLayout;
        [SerializeField] private Image palateImage;
        [SerializeField] private Text degreeText;
        [SerializeField] private Image textColorChangeImage;
        [SerializeField] private Button textColorChangeButton;
        [SerializeField] private Text degreeWordColorText;
        [SerializeField] private GameObject textColorChangePaneObj;
        [SerializeField] private DimmerButton dimmerTextColorChangeButton;
        [SerializeField] private CanvasGroup canvasTextColorChangePanel;
        [SerializeField] private List<Toggle> degreeToggleList = new List<Toggle>();
        [SerializeField] private DegreeWordChangeColorIcon textColorChangeIcon;
        [SerializeField] private ListFilterComponent listFilterComponentPrefab;
        [SerializeField] private ProfileDegreePlateIcon profileDegreePlateIconPrefab;
        [SerializeField] private ProfileDegreeWordIcon profileWordIconPrefab;

        /// <summary>
        /// Colour picker icons created by Initialize, one per ProfileDegreeWordColorType name.
        /// RestIconTextColor walks this list to move the red highlight.
        /// </summary>
        private List<DegreeWordChangeColorIcon> textColorChangeIconList = new List<DegreeWordChangeColorIcon>();

        /// <summary>
        /// Icons currently in the grid. UnSelectAllPlate and UnSelectAllWord clear their highlight
        /// before a click highlights one icon.
        /// </summary>
        private List<ProfileDegreePlateIcon> profileDegreePlateIconList = new List<ProfileDegreePlateIcon>();
        private List<ProfileDegreeWordIcon> profileDegreeWordIconList = new List<ProfileDegreeWordIcon>();
        private List<ProfileDegreeWordIcon> currentDisplayProfileWordIcons = new List<ProfileDegreeWordIcon>();

        /// <summary>
        /// Words from GetMyDegree, split by their IsFirst/IsSecond/IsThird flags. A word with
        /// several flags lands in several lists.
        /// </summary>
        private List<IProfileDegreeWordForList> firstWords = new List<IProfileDegreeWordForList>();
        private List<IProfileDegreeWordForList> secondWords = new List<IProfileDegreeWordForList>();
        private List<IProfileDegreeWordForList> thirdWords = new List<IProfileDegreeWordForList>();
        private List<IDegreePlateForList> plates = new List<IDegreePlateForList>();

        private TabType currentTabType = TabType.DegreePlate;
        private Transform listParentTransform = null;

        private string selectFirstWord;
        private long selectFirstWordId;
        private string selectSecondWord;
        /// <summary>
        /// Nullable because the second slot may be left empty by the remove icon. The first and
        /// third slot ids are plain longs.
        /// </summary>
        private long? selectSecondWordId;
        private string selectThirdWord;
        private long selectThirdWordId;

        private Sprite plateSprite;
        private long plateId;

        private bool isChangeDegree;

        /// <summary>
        /// Capacity is set to the colour enum's member count. InitDropDwonImageColorList loops up
        /// to this capacity, and both lists are indexed by (int)ProfileDegreeWordColorType.
        /// </summary>
        private List<Color> wordColorList = new List<Color>(System.Enum.GetNames(typeof(ProfileDegreeWordColorType)).Length);
        private List<string> wordColorTextList = new List<string>(System.Enum.GetNames(typeof(ProfileDegreeWordColorType)).Length);
        private Color currentWordColor;
        private ProfileDegreeWordColorType currentColorType;
        /// <summary>
        /// Ids of recently added plates and words the player has already clicked. While an id is in
        /// this set, its icon is no longer given the recent flag.
        /// </summary>
        private HashSet<long> iconIds { get { return ProfileService.profileIconIds; } }

        /// <summary>
        /// The order must match degreeToggleList, because ChangeSwitchTab casts a toggle's index
        /// straight to TabType.
        /// </summary>
        private enum TabType
        {
            DegreePlate,
            FirstWord,
            SecondWord,
            ThirdWord,
        }

        protected async override System.Threading.Tasks.Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Title = "称号設定";
            cancelButton.OnClick(_ => { _parentDialog.Hide(); });

            listParentTransform = GetComponentInChildren<ScrollRect>().content.transform;
            // The atlas must be loaded before any plate icon is built, because
            // InstantiateDegreeIcon reads it with GetCachedSpriteAtlas.
            await this.plateSampleAtlasSetting.Load();
            // Fills wordColorList and wordColorTextList, which Initialize indexes by colour type,
            // so this has to run before Initialize.
            this.InitDropDwonImageColorList();
            var profileDegreeInfo = await ProfileService.Instance.GetMyDegree();
            foreach (var plateForList in profileDegreeInfo.degreePlateViewEntity)
            {
                this.plates.Add(plateForList);
            }

            foreach (var wordForList in profileDegreeInfo.degreeWordViewEntity)
            {
                if (wordForList.IsFirst) firstWords.Add(wordForList);
                if (wordForList.IsSecond) secondWords.Add(wordForList);
                if (wordForList.IsThird) thirdWords.Add(wordForList);
            }

            //最初はプレートのアイコンたちを表示させる
            this.degreeToggleList[0].isOn = true;
            this.textColorChangeImage.gameObject.SetActive(false);
            this.textColorChangePaneObj.gameObject.SetActive(false);
            this.dimmerTextColorChangeButton.gameObject.SetActive(false);

            //ソやフィルター機能をつけるためにインスタンスしてアクティブ切り替え
            await listFilterComponentPrefab.OnDeploy(this.Deployer);
            this.listFilterComponentPrefab.Reset(PlayerDataType.ProfileDegree, null);
            this.listFilterComponentPrefab.SetDialogCenter();
            // The filter component calls ApplyDegreeWordSort when the player picks a sort. It is
            // hidden until ChangeSwitchTab selects a word tab.
            this.listFilterComponentPrefab.OnApplySort = this.ApplyDegreeWordSort;
            this.listFilterComponentPrefab.GetCurrentSortType(this.GetType().Name, PlayerDataSortType.NameAsc);
            this.listFilterComponentPrefab.gameObject.SetActive(false);

            //最初にソートしておく
            this.firstWords = this.firstWords.OrderBy(x => x.Word).ToList();
            this.secondWords = this.secondWords.OrderBy(x => x.Word).ToList();
            this.thirdWords = this.thirdWords.OrderBy(x => x.Word).ToList();

            // Toggles the colour picker pane together with its dimmer. The dimmer's OnClickDone
            // closes both, so clicking outside the pane dismisses it.
            this.textColorChangeButton.OnClick(_ =>
            {
                if (this.textColorChangePaneObj.gameObject.activeSelf)
                {
                    this.textColorChangePaneObj.gameObject.SetActive(false);
                    this.dimmerTextColorChangeButton.gameObject.SetActive(false);
                }
                else
                {
                    this.textColorChangePaneObj.gameObject.SetActive(true);
                    this.dimmerTextColorChangeButton.gameObject.SetActive(true);
                }
            });

            this.dimmerTextColorChangeButton.OnClickDone = () =>
            {
                this.textColorChangePaneObj.gameObject.SetActive(false);
                this.dimmerTextColorChangeButton.gameObject.SetActive(false);
            };
        }

        /// <summary>
        /// Clears and refills the scroll content for one tab. A null word list from
        /// GetCurrentDisplayWordList means the plate tab, so the plate branch runs. A sortList
        /// argument replaces the stored list for this build only.
        /// </summary>
        private void InstantiateDegreeIcon(TabType type, Color color, List<IProfileDegreeWordForList> sortList = null)
        {
            // Destroy is deferred until the end of the frame, so the old children are still under
            // the content transform while the new icons are added.
            foreach (Transform t in this.listParentTransform)
            {
                Destroy(t.gameObject);
            }
            this.currentDisplayProfileWordIcons.Clear();
            profileDegreeWordIconList.Clear();

            var displayWordList = sortList == null ? GetCurrentDisplayWordList(type) : sortList;
            // Chooses which stored id to mark as selected in the grid. On the second-word tab this
            // can be null, and then no word icon matches.
            long? selectId = 0;
            if (type == TabType.FirstWord)
            {
                selectId = selectFirstWordId;
            }
            else if (type == TabType.SecondWord)
            {
                selectId = selectSecondWordId;
                // The second slot gets an extra first icon that clears that slot. For example,
                // with first word "A" and third word "C", clicking it shows "AC" and stores a null
                // word and id.
                var removeIcon = Object.Instantiate(this.profileWordIconPrefab, this.listParentTransform);
                this.currentDisplayProfileWordIcons.Add(removeIcon);
                removeIcon.InitializeRemoveIcon(false);
                profileDegreeWordIconList.Add(removeIcon);
                removeIcon.button.OnClick(_ =>
                {
                    this.degreeText.text = this.selectFirstWord + this.selectThirdWord;
                    this.UnSelectAllWord();
                    removeIcon.Select();
                    this.SetDegreeWordInfo(null, null);
                    this.isChangeDegree = true;
                });
            }
            else
            {
                selectId = selectThirdWordId;
            }

            var now = TimeService.Instance.NowOnServer;

            if (displayWordList != null)
            {
                // Word tabs use four columns of 240x58 cells.
                this.displayLayout.cellSize = new Vector2(240f, 58f);
                this.displayLayout.spacing = new Vector2(9f, 8f);
                this.displayLayout.constraintCount = 4;

                foreach (var word in displayWordList)
                {
                    var icon = Object.Instantiate(this.profileWordIconPrefab, this.listParentTransform);
                    this.currentDisplayProfileWordIcons.Add(icon);
                    textColorChangeImage.gameObject.SetActive(true);
                    profileDegreeWordIconList.Add(icon);
                    // Passes true for the fourth argument only when the item is less than one day
                    // old on the server clock and its id is not yet in iconIds. The first click
                    // adds the id, so later rebuilds pass false.
                    var diffTime = now - word.CreatedAt;
                    icon.Initialize(word.ItemId, word.Word, color, diffTime.Days < 1 && !iconIds.Contains(word.ItemId), word.ItemId == selectId);

                    icon.button.OnClick(_ =>
                    {
                        if (diffTime.Days < 1) iconIds.Add(word.ItemId);
                        this.UnSelectAllWord();
                        icon.Select();
                        // Stores the clicked word into the slot given by currentTabType, then
                        // rebuilds the preview text from all three slots.
                        this.SetDegreeWordInfo(icon._degreeWordId, icon._degreeText.text);
                        this.degreeText.text = this.selectFirstWord + this.selectSecondWord + this.selectThirdWord;
                        this.isChangeDegree = true;
                    });
                }
            }
            else
            {
                // The plate tab uses three columns of 320x58 cells.
                this.displayLayout.cellSize = new Vector2(320f, 58f);
                this.displayLayout.spacing = new Vector2(10f, 12f);
                this.displayLayout.constraintCount = 3;

                profileDegreePlateIconList.Clear();
                foreach (var plate in this.plates)
                {
                    var icon = Object.Instantiate(this.profileDegreePlateIconPrefab, this.listParentTransform);
                    var atlas = this.plateSampleAtlasSetting.GetCachedSpriteAtlas();
                    // The sprite is looked up by the plate's ResourcePath in the sample atlas. The
                    // same sprite is shown in the preview and kept as plateSprite on click.
                    var sprite = atlas.GetSprite(plate.ResourcePath);

                    textColorChangeImage.gameObject.SetActive(false);
                    profileDegreePlateIconList.Add(icon);
                    var diffTime = now - plate.CreatedAt;
                    icon.Initialize(plate.ItemId, sprite, diffTime.Days < 1 && !iconIds.Contains(plate.ItemId), plate.ItemId == plateId);

                    icon.button.OnClick(_ =>
                    {
                        if (diffTime.Days < 1) iconIds.Add(plate.ItemId);
                        this.UnSelectAllPlate();
                        icon.Select();
                        this.palateImage.sprite = sprite;
                        this.plateSprite = sprite;
                        this.plateId = plate.ItemId;
                        this.isChangeDegree = true;
                    });
                }
            }
        }

        /// <summary>
        /// Rebuilds the grid for whichever toggle is on. Toggle 0 is the plate tab, so the
        /// sort/filter component is shown only for indices 1 to 3.
        /// </summary>
        public void ChangeSwitchTab()
        {
            for (int i = 0; i < this.degreeToggleList.Count; i++)
            {
                if (this.degreeToggleList[i].isOn)
                {
                    currentTabType = (TabType)i;
                    this.listFilterComponentPrefab.gameObject.SetActive(i != 0);
                    InstantiateDegreeIcon(currentTabType, currentWordColor, null);
                }
            }
        }

        /// <summary>
        /// Copies the current title from the show parameters into the selection fields, so an
        /// untouched dialog shows the saved title with its own ids marked. It builds the grid for
        /// the current tab and creates the colour picker icons. The OK handler is wired here
        /// because it needs param's callback.
        /// </summary>
        public void Initialize(DegreeSettingDialog.ShowParameterType param)
        {
            this.palateImage.sprite = param.currentPlateSprite;
            plateSprite = param.currentPlateSprite;
            this.degreeText.text = param.firstWord + param.secondWord + param.thirdWord;
            currentColorType = param.textColor;
            this.degreeText.color = this.wordColorList[(int)currentColorType];
            currentWordColor = this.wordColorList[(int)currentColorType];
            this.degreeWordColorText.text = this.wordColorTextList[(int)param.textColor];
            this.degreeWordColorText.color = this.wordColorList[(int)param.textColor];

            selectFirstWord = param.firstWord;
            selectFirstWordId = param.firstWordId;
            selectSecondWord = param.secondWord;
            selectSecondWordId = param.secondWordId;
            selectThirdWord = param.thirdWord;
            selectThirdWordId = param.thirdWordId;
            plateId = param.plateId;
            InstantiateDegreeIcon(currentTabType, currentWordColor, null);

            var colorCount = System.Enum.GetNames(typeof(ProfileDegreeWordColorType)).Length;
            // One picker icon is created per colour type. The current colour's label is drawn red
            // and the others white, and RestIconTextColor reapplies this after a change.
            for (var i = 0; i < colorCount; i++)
            {
                var icon = Object.Instantiate(this.textColorChangeIcon, this.canvasTextColorChangePanel.transform);
                icon.Initialize(this.wordColorList[i], (ProfileDegreeWordColorType)i, this.wordColorTextList[i]);
                icon._colorText.color = currentWordColor != icon._colorImage.color ? Color.white : Color.red;
                textColorChangeIconList.Add(icon);
                icon.button.OnClick(_ =>
                {
                    // Picking a colour rebuilds the grid so the word icons are tinted with it,
                    // then closes the pane.
                    currentWordColor = icon._colorImage.color;
                    currentColorType = icon._colorType;
                    this.degreeWordColorText.text = icon._colorText.text;
                    this.degreeWordColorText.color = currentWordColor;
                    this.degreeText.color = currentWordColor;
                    InstantiateDegreeIcon(currentTabType, currentWordColor, null);
                    this.textColorChangePaneObj.gameObject.SetActive(false);
                    this.dimmerTextColorChangeButton.gameObject.SetActive(false);
                    RestIconTextColor();
                    isChangeDegree = true;
                });
            }

            // Hides the dialog in every case. changeDegree receives the selection fields only if a
            // word, plate or colour click set isChangeDegree.
            okButton.OnClick(_ =>
            {
                if (isChangeDegree)
                {
                    param.changeDegree?.Invoke(selectFirstWord, selectFirstWordId, selectSecondWord, selectSecondWordId, selectThirdWord, selectThirdWordId, currentColorType, plateSprite, plateId);
                }
                _parentDialog.Hide();
            });
        }

        /// <summary>
        /// Compares each picker swatch with currentWordColor by Color equality and draws only the
        /// matching label in red.
        /// </summary>
        private void RestIconTextColor()
        {
            foreach (var icon in this.textColorChangeIconList)
            {
                icon._colorText.color = currentWordColor != icon._colorImage.color ? Color.white : Color.red;
            }
        }

        /// <summary>
        /// DateDesc and DateAsc sort the stored slot list in place, so its new order stays for
        /// later tab switches. NameAsc builds a new list used only for this rebuild.
        /// </summary>
        private void ApplyDegreeWordSort(PlayerDataSortType sortType)
        {
            var list = this.GetCurrentDisplayWordList(this.currentTabType);

            switch (sortType)
            {
                case PlayerDataSortType.DateDesc:
                    list.Sort((a, b) => b.CreatedAt.CompareTo(a.CreatedAt));
                    break;
                case PlayerDataSortType.DateAsc:
                    list.Sort((a, b) => a.CreatedAt.CompareTo(b.CreatedAt));
                    break;
                case PlayerDataSortType.NameAsc:
                    list = list.OrderBy(x => x.Word).ToList();
                    break;
            }

            this.InstantiateDegreeIcon(currentTabType, currentWordColor, list);
        }

        /// <summary>
        /// Returns the stored list itself rather than a copy, so sorting it in place changes the
        /// slot list. It returns null for DegreePlate.
        /// </summary>
        private List<IProfileDegreeWordForList> GetCurrentDisplayWordList(TabType type)
        {
            if (type == TabType.FirstWord)
            {
                return firstWords;
            }
            else if (type == TabType.SecondWord)
            {
                return secondWords;
            }
            else if (type == TabType.ThirdWord)
            {
                return thirdWords;
            }

            return null;
        }

        /// <summary>
        /// Writes into the slot of the current tab. The first and third slots call id.Value, so
        /// only the second slot, set by the remove icon, accepts a null id. On the plate tab it
        /// does nothing.
        /// </summary>
        private void SetDegreeWordInfo(long? id, string text)
        {
            switch (currentTabType)
            {
                case TabType.DegreePlate:
                    break;
                case TabType.FirstWord:
                    this.selectFirstWord = text;
                    this.selectFirstWordId = id.Value;
                    break;
                case TabType.SecondWord:
                    this.selectSecondWord = text;
                    this.selectSecondWordId = id;
                    break;
                case TabType.ThirdWord:
                    this.selectThirdWord = text;
                    this.selectThirdWordId = id.Value;
                    break;
            }
        }

        private void InitDropDwonImageColorList()
        {
            // Casts each index to the enum, so only the eight listed members add entries. List
            // position i lines up with type i only while those members have the values 0 and up in
            // order.
            for (int i = 0; i < wordColorList.Capacity; i++)
            {
                ProfileDegreeWordColorType eachColorType = (ProfileDegreeWordColorType)i;
                switch (eachColorType)
                {
                    case ProfileDegreeWordColorType.Black:
                        // The parse result is not checked; the parsed colour is added either way.
                        ColorUtility.TryParseHtmlString("#000000", out var basicBlack);
                        wordColorList.Add(basicBlack);
                        wordColorTextList.Add("黒色");
                        break;
                    case ProfileDegreeWordColorType.Tea:
                        ColorUtility.TryParseHtmlString("#a52a2a", out var basicTea);
                        wordColorList.Add(basicTea);
                        wordColorTextList.Add("茶色");
                        break;
                    case ProfileDegreeWordColorType.Red:
                        ColorUtility.TryParseHtmlString("#df0000", out var basicRed);
                        wordColorList.Add(basicRed);
                        wordColorTextList.Add("赤色");
                        break;
                    case ProfileDegreeWordColorType.Purple:
                        ColorUtility.TryParseHtmlString("#c700df", out var basicPurple);
                        wordColorList.Add(basicPurple);
                        wordColorTextList.Add("紫色");
                        break;
                    case ProfileDegreeWordColorType.Blue:
                        ColorUtility.TryParseHtmlString("#0015df", out var basicBlue);
                        wordColorList.Add(basicBlue);
                        wordColorTextList.Add("青色");
                        break;
                    case ProfileDegreeWordColorType.LightBlue:
                        ColorUtility.TryParseHtmlString("#0079df", out var basicLightBlue);
                        wordColorList.Add(basicLightBlue);
                        wordColorTextList.Add("水色");
                        break;
                    case ProfileDegreeWordColorType.Orange:
                        ColorUtility.TryParseHtmlString("#e36b00", out var basicOrange);
                        wordColorList.Add(basicOrange);
                        wordColorTextList.Add("橙色");
                        break;
                    case ProfileDegreeWordColorType.Green:
                        ColorUtility.TryParseHtmlString("#1a7d00", out var basicGreen);
                        wordColorList.Add(basicGreen);
                        wordColorTextList.Add("緑色");
                        break;
                }
            }
        }

        private void UnSelectAllPlate()
        {
            foreach (var icon in this.profileDegreePlateIconList)
            {
                icon.Unselect();
            }
        }

        private void UnSelectAllWord()
        {
            foreach (var icon in this.profileDegreeWordIconList)
            {
                icon.Unselect();
            }
        }

        protected override void OnPanelUndeploy()
        {
        }
    }
}
