/*
 * Lets the player assign home-menu scenes to a row of pallet slots, by dragging or clicking scene
 * icons, and saves the result. Initialize must run first. It collects the icons found under this
 * object, disables the parent dialog's OK button, registers the drop targets and wires up the icon
 * and pallet handlers, and InitializePallets loads the current menu from HomeService. Every change
 * goes through SetMenu, which updates one pallet, moves that pallet's highlight frame onto the
 * matching icon and enables OK. UpdateMenuAsync sends the scene types of the first four pallets
 * back to the service.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class HomeMenuCustomizeDialogPanel : DeployableComponentBase
    {
        [SerializeField] private HomeMenuCustomizePallet[] Pallets;
        [SerializeField] private HomeMenuCustomizeIcon[] Icons;
        [SerializeField] private Button[] SelectedFrames;

        [SerializeField] private DragAndDropSystem _dragAndDropSystem;
        [SerializeField] private Transform FloatIconParent;
        [SerializeField] private DropTo DialogDropTo;
        private CommonDialog BaseDialog;

        public void Initialize()
        {
            // The inspector array is replaced by the icons found under this object, so Icons
            // follows hierarchy order; SetFrame uses it to find where to place frames.
            Icons = transform.GetComponentsInChildren<HomeMenuCustomizeIcon>();

            BaseDialog = GetComponentInParent<CommonDialog>();
            // OK stays disabled until SetMenu runs, so the menu can't be confirmed before the user
            // changes something.
            BaseDialog.InteractableOkButton(false);
            // The dialog itself is a drop target: a pallet dropped there lands on something
            // without a pallet component, so its drop handler clears that pallet.
            _dragAndDropSystem.AddDropTo(DialogDropTo);
            InitializeIcons();
            InitializePallets();
        }

        private void InitializeIcons()
        {
            foreach (var icon in Icons)
            {
                var dropTo = icon.GetComponent<DropTo>();
                _dragAndDropSystem.AddDropTo(dropTo);

                // An icon dropped on a pallet first clears any pallet that already holds the same
                // scene, so a scene sits in at most one slot. Drops anywhere else are ignored.
                MakeDraggableObject(icon.DragComponent, component =>
                {
                    var pallet = component.GetComponent<HomeMenuCustomizePallet>();
                    if (pallet != null)
                    {
                        //一度選択状態を解除する
                        Pallets.FirstOrDefault(it => it.SceneType == (int)icon.SceneType)?.SetSceneType(0);
                        SetMenu(pallet, (int)icon.SceneType);
                    }
                });

                // A click toggles the icon. If a pallet already holds its scene, that pallet is
                // cleared; otherwise the scene goes into the selected pallet, and nothing happens
                // when no pallet is selected.
                icon.IconButton.OnClick(_ =>
                {
                    //一度選択状態を解除する
                    var selectedPallet = Pallets.FirstOrDefault(it => it.SceneType == (int)icon.SceneType);
                    if (selectedPallet == null)
                    {
                        var pallet = Pallets.FirstOrDefault(it => it.IsSelected);
                        if (pallet == null)
                        {
                            return;
                        }
                        SetMenu(pallet, (int)icon.SceneType);
                    }
                    else
                    {
                        SetMenu(selectedPallet, 0);
                    }
                });
            }
        }

        private void InitializePallets()
        {
            // Pallets[i] assumes there are at least as many pallets as entries in the returned
            // menu.
            var menuList = HomeService.Instance.GetHomeCustomMenu();
            for (int i = 0; i < menuList.Length; ++i)
            {
                var pallet = Pallets[i];
                pallet.Initialize(menuList[i]);

                // Clicking a pallet selects it and unselects all others, which makes it the target
                // of later icon clicks.
                pallet.IconButton.OnClick(_ => Array.ForEach(
                    Pallets,
                    (it) =>
                    {
                        it.Select(it == pallet);
                    }
                ));

                SetFrame(menuList[i], i);

                var dropTo = pallet.GetComponent<DropTo>();
                _dragAndDropSystem.AddDropTo(dropTo);


                // A pallet dropped on another pallet swaps their scenes. For example, if A holds 3
                // and B holds 5, prevIndex is 5, B becomes 3 and A becomes 5; prevIndex has to be
                // read before B is overwritten. A drop anywhere else clears the dragged pallet.
                MakeDraggableObject(pallet.DragComponent, component =>
                {
                    //隣のPalletのスクリプトを返すかNULLの場合、それはIcon
                    var icon = component.GetComponent<HomeMenuCustomizePallet>();
                    if (icon == null)
                    {
                        SetMenu(pallet, 0);
                    }
                    else
                    {
                        var prevIndex = icon.SceneType;
                        SetMenu(icon, pallet.SceneType);
                        SetMenu(pallet, prevIndex);
                    }
                });
            }
        }

        public async Task UpdateMenuAsync()
        {
            // Only pallets 0 to 3 are sent, so at least four pallets must exist.
            await HomeService.Instance.SetHomeCustomMenu(Pallets[0].SceneType, Pallets[1].SceneType, Pallets[2].SceneType, Pallets[3].SceneType);
        }

        private void SetMenu(HomeMenuCustomizePallet pallet, int sceneType)
        {
            pallet.SetSceneType(sceneType);
            // The pallet's position in Pallets picks which of the SelectedFrames follows it.
            var index = AlgoUtil.FirstIndex(Pallets, pallet).Value;
            SetFrame(sceneType, index);

            BaseDialog.InteractableOkButton(true);
        }

        private void SetFrame(int menuNumber, int frameIndex)
        {
            // The frame is shown only when some icon carries this scene number, so a pallet whose
            // scene matches no icon has its frame hidden.
            var iconindex = Array.FindIndex(Icons, it => (int)it.SceneType == menuNumber);
            SelectedFrames[frameIndex].gameObject.SetActive(iconindex >= 0);

            if (SelectedFrames[frameIndex].gameObject.activeSelf)
            {
                // The frame is moved to the matching icon's world position, so it highlights the
                // icon that is in use.
                SelectedFrames[frameIndex].transform.position = Icons[iconindex].transform.position;
            }
        }

        /// <summary>
        /// ドラック＆ドロップ挙動が実装されたゲームオブジェクトのセットアップ
        /// </summary>
        /// <param name="drag">ドラック可能状態にする対象UIオブジェクト</param>
        /// <param name="dropAction">ドラックアイコンをドロップした場合に実行する処理</param>
        private void MakeDraggableObject(DraggableBasic drag, Action<Component> dropAction)
        {
            _dragAndDropSystem.AddDragable(drag);

            // The floating avatar is built from the dragged object itself under FloatIconParent;
            // the prefab argument is ignored.
            drag.EvCustomGetDraggingAvatar = (prefab) => DragAndDropSystem.MakeDragObject(drag.gameObject, FloatIconParent);
            //ドロップ処理
            drag.EvOnEndDragWithDrop = (status) => dropAction?.Invoke((Component)(object)status.HoverElement);
        }

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            return Task.CompletedTask;

        }

        public override void OnUndeploy()
        {
        }

        private void Update()
        {
        }
    }
}
