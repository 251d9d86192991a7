/*
 * Shows download progress as a slider, a percentage and a file count, and fires the completion
 * callback when a status arrives marked finished. Initialize stores the arguments and asks
 * LoadingScreen to set up the loading visuals. Depending on the returned type, it starts a
 * coroutine that swaps the tips text or the still image every ten seconds. The coroutine stops
 * once Progress sets isFinish.
 */
using Assets.Scripts.Library.Resource;
using Gemini;
using GeServerAgent;
using GeServerAgent.Model.Entity.ViewModel.Loading;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini {
	public class BatchDownloadDialogPanel : DialogPanelBase<BatchDownloadDialog, BatchDownloadDialog.DialogArgs> {

		public override bool UseDialogFrame => false;

		[SerializeField]
		private Slider slider;  //スライダーの変数を作る
		[SerializeField]
		private Text sliderValueText;
		[SerializeField]
		private Text totalProgress; //(0/10)という感じの同士を何番目かの表示
		[SerializeField]
		private ParticleSystem particleSystemOnLoading;
		[SerializeField]
		private Image unitStandImage;
		[SerializeField]
		private Text tipsText;
		[SerializeField]
		private Image stillImage;

		BatchDownloadDialog.DialogArgs _param;

		bool isFinish = false;

		LoadingScreenService.LoadingType Type;

		/// <summary>
		/// The fraction is currentFileNumber divided by currentGroupFileCount; the 1.0f factor
		/// forces float division. For example, 3 of 8 files gives 0.375, shown as "37.50%" and
		/// "3/8".
		/// </summary>
		public void Progress(Assets.Scripts.Library.Resource.DownloadStatus downloadStatus) {
			//ダウンロード進行状況に応じてスライダーバーの表示
			float currentValue = ((1.0f * downloadStatus.currentFileNumber) / downloadStatus.currentGroupFileCount);
			slider.value = currentValue;

			// Values of 1 or more print a plain "100%" rather than "100.00%".
			if(currentValue < 1.0f) {
				sliderValueText.text = $"{(currentValue * 100):F2}%";
			} else {
				sliderValueText.text = "100%";
			}

 
			totalProgress.text = $"{downloadStatus.currentFileNumber}/{downloadStatus.currentGroupFileCount}";

			// Setting isFinish also ends the tips and still-image loops once their current wait
			// finishes.
			isFinish = downloadStatus.isFinish;
			if(isFinish) {
				_param?.OnComplete?.Invoke();
				_parentDialog.Hide();
				var date = DateTime.Now.ToString();
				GeLogger.Debug("=============hide"+date);
			}
		}

		/// <summary>
		/// Because this is async void, the show call returns before the loading visuals are set up,
		/// and exceptions are not passed back to the caller.
		/// </summary>
		public async void Initialize(BatchDownloadDialog.DialogArgs param) {
			this._param = param;
			
			var resultData = await LoadingScreen.LoadingViewSetting(particleSystemOnLoading, unitStandImage, tipsText, stillImage, true);
			if (resultData != null)
			{
				var loadingType = resultData.Type;
				// Type 1 cycles tips text, type 2 cycles still images, and 0 or any other value
				// keeps the initial visuals.
				switch (loadingType)
				{
					case 1://ローディングTips
						await this.StartCoroutine("UpdateTips");
						break;
					case 2://ローディング画像
						await this.StartCoroutine("UpdateStill");
						break;
					case 0://デフォルト
						break;
				}
			}
		}

		private IEnumerator UpdateTips()
		{
			
			// The wait comes before each swap, so the first replacement appears ten seconds in; a
			// null or empty message keeps the current text.
			while (!isFinish) {
				//待ちたい秒数
				yield return new WaitForSeconds(10);
				var loadData = LoadingScreenService.Instance.GetRandomLoadingMessage(true, LoadingScreenService.LoadingType.Tips);					
				if (loadData != null && !string.IsNullOrEmpty(loadData.Message))
				{
					this.tipsText.text = loadData.Message;
				}
			}
		}

		private IEnumerator UpdateStill()
		{
			while (!isFinish) {
				//待ちたい秒数
				yield return new WaitForSeconds(10);
				var loadData = LoadingScreenService.Instance.GetRandomLoadingMessage(true, LoadingScreenService.LoadingType.Still);
				// Loads the image at Loading/<id>.png and waits for loading to finish before
				// replacing the sprite; an empty id skips that round.
				if (loadData != null && !string.IsNullOrEmpty(loadData.ImageResourceId))
				{
					var image = BackgroundImageSetting.CreateInstance("Loading/" + loadData.ImageResourceId + ".png");
					yield return image.LoadOnCoroutine(true);
					stillImage.sprite = image.GetCachedSprite();
				}
			}
		}

		private void Bind(SceneModel model) {
		}

		protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption) {

			this.Bind(deployer.SceneModel);
			// Resets the slider to zero on deploy, so no earlier value shows before the first
			// progress update.
			this.slider.value = 0;

			return Task.CompletedTask;
		}
		protected override void OnPanelUndeploy() {
		}
	}
}
