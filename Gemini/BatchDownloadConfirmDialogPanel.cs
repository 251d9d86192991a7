/*
 * Lets the player choose whether to watch a movie and whether to bulk-download data, using two
 * toggles that both start checked, then runs the chosen path when OK is pressed. Refresh must
 * store the dialog arguments before OK is pressed, because every path reads their callbacks. The
 * movie paths open MoviePlayerDialog and route its playback requests through a subject observed on
 * the main thread. The download paths check free storage, open BatchDownloadDialog and forward the
 * downloader's progress into it. Every path that finishes invokes OnComplete and fades the parent
 * dialog out.
 */
using System;
using System.Threading.Tasks;
using Assets.Scripts.Library.Resource;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using GeServerAgent;
using GeServerAgent.Utility;
using Gemini.Resource.Cache;

namespace Gemini {
	public class BatchDownloadConfirmDialogPanel : DialogPanelBase<BatchDownloadConfirmDialog, BatchDownloadConfirmDialog.DialogArgs> {
		[SerializeField]
		private Button checkButtonForMovie;
		[SerializeField]
		private Image checkMarkForMovie;
		[SerializeField]
		private Button checkButtonForData;
		[SerializeField]
		private Image checkMarkForData;
		[SerializeField]
		private ButtonHolderMediumWide okButtonHolder;
		public override bool UseDialogFrame => true;
		/// <summary>
		/// Both toggles start true, so pressing OK without touching them takes the
		/// movie-plus-download path.
		/// </summary>
		private ReactiveProperty<bool> _checkForMovie = new ReactiveProperty<bool>(true);
		private ReactiveProperty<bool> _checkForData = new ReactiveProperty<bool>(true);
		/// <summary>
		/// Carries actions pushed from the movie dialog's send callback; the subscription in Start
		/// delivers them on the main thread before invoking them.
		/// </summary>
		private Subject<Action> _sendMoviePlayerDialog = new Subject<Action>();

		/// <summary>
		/// Subscription to the downloader's progress stream, disposed in the completion callback so
		/// progress stops reaching the finished dialog.
		/// </summary>
		private IDisposable ProgressDipposable = null;
		private BatchDownloadConfirmDialog.DialogArgs _dialogArgs;
        // Start is called before the first frame update
        void Start()
        {
			// AddTo ties the subscription to this component, so it ends when the panel's
			// GameObject is destroyed.
			Observable
				.ObserveOnMainThread(this._sendMoviePlayerDialog)
				.Subscribe(sendDialog => {
                    sendDialog?.Invoke();
				})
				.AddTo(this);
        }

		private void SendMoviePlayerDialog(MoviePlayerDialog dialog, MoviePlayerDialog.DialogArgs arg) {
			dialog.PlayMovie(arg);
		}

		protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption) {
			this.Title = "初回ダウンロード";
			this.checkButtonForMovie.OnClick(_ => {
				this._checkForMovie.Value = !this._checkForMovie.Value;
			});
			this.checkButtonForData.OnClick(_ => {
				this._checkForData.Value = !this._checkForData.Value;
			});
			// A ReactiveProperty pushes its current value on subscribe, so both check marks match
			// the initial true state right after deploy.
			this._checkForMovie
				.Subscribe(value => {
					this.checkMarkForMovie.gameObject.SetActive(value);
				});
			this._checkForData
				.Subscribe(value => {
					this.checkMarkForData.gameObject.SetActive(value);
				});
			// Decision table for OK: movie and data checks storage, then plays and downloads;
			// movie only just plays; data only checks storage, then downloads; neither completes
			// at once and fades out. On low storage the message is shown and this dialog stays
			// open, so OK can be pressed again with different choices.
			this.okButtonHolder.Deploy(this).OnClick(async _ => {
                try {
					if(this._checkForMovie.Value) {
						if(this._checkForData.Value) {
							if(!SingletonMonoBehaviour<BatchDownloadForAndroid>.Instance.CheckAvailableStorage()) {
								this.ShowStrageComfirmDialog();
								return;
							}
							await this.PlayMovieAndBatchDownload();
						} else {
							await this.PlayMovie();
						}
					} else {
						if(this._checkForData.Value) {
							if(!SingletonMonoBehaviour<BatchDownloadForAndroid>.Instance.CheckAvailableStorage()) {
								this.ShowStrageComfirmDialog();
							} else {
								await this.BatchDownload();
							}
						} else {
							this._dialogArgs?.OnComplete?.Invoke();
							this._parentDialog.FadeOut();
						}
					}
				}catch(Exception e) {
                    SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
				}
			});
			return Task.CompletedTask;
		}
		public void Refresh(BatchDownloadConfirmDialog.DialogArgs dialogArgs) {
			this._dialogArgs = dialogArgs;
		}
		/// <summary>
		/// Downloading starts inside onMovieStart with TryDownload(true), so it runs while the
		/// movie plays. The progress dialog opens only when the movie ends.
		/// </summary>
		private async Task PlayMovieAndBatchDownload() {
			var playMovie = this._dialogArgs?.OnMovieStart;
			var BatchDownloder = SingletonMonoBehaviour<BatchDownloadForAndroid>.Instance;
			await MoviePlayerDialog.ShowDialog(
				new MoviePlayerDialog.DialogArgs(
					onMovieStart: () => {
						playMovie?.Invoke();
						// Clearing the captured delegate means a repeated onMovieStart call within
						// this movie dialog does not call the caller's callback again.
						playMovie = null;
						this.gameObject.SetActive(false);
						BatchDownloder.TryDownload(true);
					},
					onMovieEnd: async () => {
						this._dialogArgs?.OnDownloadStart?.Invoke();
						var dialog = await BatchDownloadDialog.ShowDialog(
							new BatchDownloadDialog.DialogArgs(
							onComplete: () => {
								ProgressDipposable?.Dispose();
								this._dialogArgs?.OnComplete?.Invoke();
                                this._parentDialog.FadeOut();
							}), this);
						BatchDownloder.IsWaitDownLoad = false;
						this.ProgressDipposable = BatchDownloder.OnProgressValue.Subscribe(x => {
							dialog.dialogPanel.Progress(x);
						}).AddTo(this);
						// Passes the downloader's current status to ProgressValue after the
						// subscription above exists, so whatever that call reports reaches the
						// just-opened dialog.
						BatchDownloder.ProgressValue(BatchDownloder.CurrentDownloadStatus);
						
					}
				), this, (sender, sendArg) => {
					// The send request is queued on the subject instead of calling PlayMovie
					// directly, so SendMoviePlayerDialog runs through the main-thread subscription
					// set up in Start.
					_sendMoviePlayerDialog.OnNext(() => {
						SendMoviePlayerDialog(sender, sendArg);
					});
				});
		}

		/// <summary>
		/// Movie only, with no download: OnComplete and the fade-out run when the movie ends.
		/// </summary>
		private async Task PlayMovie() {
			var playMovie = this._dialogArgs?.OnMovieStart;
			await MoviePlayerDialog.ShowDialog(
				new MoviePlayerDialog.DialogArgs(
					onMovieStart: () => {
						playMovie?.Invoke();
						playMovie = null;
						this.gameObject.SetActive(false);
					},
					onMovieEnd: () => {
						this._dialogArgs?.OnComplete?.Invoke();
                        this._parentDialog.FadeOut();
                    }
				), this, (sender, sendArg) => {
					_sendMoviePlayerDialog.OnNext(() => {
						SendMoviePlayerDialog(sender, sendArg);
					});
				});
		}

		/// <summary>
		/// Download only: the progress subscription is attached before TryDownload(false) starts
		/// the download, so early progress values reach the dialog.
		/// </summary>
		private async Task BatchDownload()
		{
			this._dialogArgs?.OnDownloadStart?.Invoke();
			var BatchDownloder = SingletonMonoBehaviour<BatchDownloadForAndroid>.Instance;
			var dialog = await BatchDownloadDialog.ShowDialog(
				new BatchDownloadDialog.DialogArgs(
				onComplete: () => {
					ProgressDipposable?.Dispose();
					this._dialogArgs?.OnComplete?.Invoke();
					this._parentDialog.FadeOut();
				}), this);
            this.ProgressDipposable = BatchDownloder.OnProgressValue.Subscribe(x => {
                dialog.dialogPanel.Progress(x);
            }).AddTo(this);

            this.gameObject.SetActive(false);
			BatchDownloder.TryDownload(false);
		}

		private void ShowStrageComfirmDialog() {
			// SceneModel is used without a null check, so the arguments must carry a scene model
			// whenever the data option can be chosen.
			this._dialogArgs.SceneModel.View.ShowMessageDialog(
				"エラー",
				"端末の空き容量が不足しています。\r\n １ＧＢの空き容量を用意してから再度お試しください。",
				null
			);
		}

		protected override void OnPanelUndeploy() {
		}
	}
}
