/*
 * Shows the home model's login popups one at a time once the home state becomes InLoginPopup,
 * starting at index 0. Each close button runs Close, which stores the checkbox choice in the
 * current popup's IsVisible and fires the "Next" animation trigger. After the last popup, Close
 * sends the image ids of every popup marked not visible to LoginPopupService. OnNext advances
 * currentPopupIndex; when the index passes the end of the list, the object hides itself and asks
 * the home model for its next state.
 */
namespace Gemini
{
    using GeServerAgent.Model.Service;
    using Config;
    using System.Linq;
    using System.Threading.Tasks;

    using UnityEngine;
    using UnityEngine.UI;
    using UniRx;
    using System;

    public class HomeLoginPopupBinder : DefaultBinder
    {
        [SerializeField]
        private GameObject dialogRoot;

        [SerializeField]
        private Button[] closeButtons = new Button[2];

        [SerializeField]
        private Image popupImage;

        [SerializeField]
        private Toggle checkButton;
        
        [SerializeField]
        private Animator dialogAnim;

        // シーンの遷移先に伝達するための情報は以下の
        // Model に持つ
        private HomeModel homeModel;
        private int currentPopupIndex;

        /// <summary>
        /// When the toggle is on, the user opted out of this popup, so Close stores the inverse in
        /// IsVisible.
        /// </summary>
        private bool IsHidePopup => this.checkButton.isOn;

        // シーン読み込み完了時の処理
        public override void Bind(SceneModel model)
        {
            gameObject.SetActive(false);
            homeModel = model.FindModel<HomeModel>();
            homeModel.OnCurrentState
                .Where(state => state == HomeState.InLoginPopup)
                .Subscribe(_ =>
                {
                    this.ShowPopupImage(0);
                })
                .AddTo(Disposables);

            foreach (var closeButton in this.closeButtons)
            {
                Func<Button, Task> onClick = async _ =>
                {
                    await this.Close();
                };
                closeButton.OnClick(onClick, 0.5f, null);
            }
        }

        public async Task Close()
        {
            this.homeModel.Resource.Popups[this.currentPopupIndex].IsVisible = !IsHidePopup;
            this.dialogAnim.SetTrigger("Next");

            // With 3 popups, closing index 2 gives 3 >= 3, so the server update happens only when
            // the last popup closes.
            if (this.currentPopupIndex + 1 >= homeModel.Resource.Popups.Count)
            {
                await LoginPopupService.Instance.UpdateVisble(this.homeModel.Resource.Popups.Where(p => !p.IsVisible).Select(p => p.Entity.PopupImageId).ToList());
            }
        }

        // 戻る
        public void OnReturn()
        {
        }

        // 次へ
        public void OnNext()
        {
            this.ShowPopupImage(this.currentPopupIndex + 1);
        }

        private void ShowPopupImage(int popupIndex)
        {
            this.currentPopupIndex = popupIndex;
            if (popupIndex < this.homeModel.Resource.Popups.Count)
            {
                gameObject.SetActive(true);
                // The toggle is reset for each popup so a choice made on one popup does not carry
                // over to the next.
                this.checkButton.isOn = false;
                
                this.dialogAnim.gameObject.SetActive(true);

                this.popupImage.sprite = this.homeModel.Resource.Popups[this.currentPopupIndex].Sprite;
                // Index 0 is shown without the Return trigger; every later index fires it.
                if (popupIndex > 0)
                {
                    this.dialogAnim.SetTrigger("Return");
                }
            }
            else
            {
                gameObject.SetActive(false);
                this.homeModel.GoToNextState();
            }
        }
    }
}
