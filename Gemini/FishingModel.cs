/*
 * Holds the fishing page's state and event streams. Parameterless methods push a value into a
 * private Subject, and views observe that value through the matching On... property.
 * ReactiveProperty fields hold the current zone, the selected bait and the experience.
 * ReadPlayerFishingStatus copies the service's stored fishing status into those properties, and
 * SyncFishingEvent fetches the running event from the server. Chapter, the background path and the
 * current bait are looked up through FishService on every read and are not cached.
 */
using GeServerAgent.Model.Entity.ViewModel.Fishing;
using GeServerAgent.Model.Service;
using Gemini.Tutorial;
using System;
using System.Threading.Tasks;
using UniRx;

namespace Gemini {
  public class FishingModel : PageModelBase {
    /// <summary>
    /// Zone used until ReadPlayerFishingStatus runs, and again whenever the service has no stored
    /// status.
    /// </summary>
    private const int
      DefaultFishingZoneId = 1; // 初期化時に使用するフィッシングゾーン

    // 釣りを開始する
    public IObservable<Unit> OnStartFishing {
      get { return this.startFishing; }
    }
    public readonly string gachaticketName = "宝箱";
    private Subject<Unit> startFishing = new Subject<Unit>();

    public void StartFishing() {
      // A Subject only reaches observers that are already subscribed, so a call made before the
      // view subscribes is not replayed to it later.
      this.startFishing.OnNext(Unit.Default);
    }

    // 餌の変更ダイアログを表示する
    public IObservable<Unit> OnShowBaitDialog {
      get { return this.showBaitDialog; }
    }
    private Subject<Unit> showBaitDialog = new Subject<Unit>();

    public void ShowBaitDialog() {
      this.showBaitDialog.OnNext(Unit.Default);
    }

    // 今開催しているフィッシングイベント
    private FishingEventEntity _fishingEvent;
    public FishingEventEntity FishingEvent { get { return this._fishingEvent; } }

    /// <summary>
    /// On failure the exception goes to the shared ExceptionHandler instead of propagating, and
    /// FishingEvent keeps its previous value, which is null until a fetch succeeds.
    /// </summary>
    public async Task SyncFishingEvent() {
      try {
        this._fishingEvent = await FishService.Instance.GetCurrentFishEvent();
      } catch (Exception ex) {
        ExceptionHandler.Instance.Handle(ex);
      }
    }


    // メッセージ
    public ReactiveCollection<string> MsgCollection {
      get { return this.msgCollection; }
    }
    /// <summary>
    /// Observers can react to items being added or removed; nothing in this class writes to the
    /// collection.
    /// </summary>
    private ReactiveCollection<string> msgCollection =
        new ReactiveCollection<string>();

    // 表示する通知メッセージ
    public ReactiveProperty<string> Notification {
      get { return this.notification; }
    }
    private ReactiveProperty<string> notification =
        new ReactiveProperty<string>();

    // 釣った
    public IObservable<FishingResultEntity> OnCatchFish {
      get { return this.catchFish; }
    }
    private Subject<FishingResultEntity> catchFish =
        new Subject<FishingResultEntity>();

    public void CatchFish(FishingResultEntity result) {
      this.catchFish.OnNext(result);
    }

    // 釣り場を選択する
    public IObservable<Unit> OnReadyFishingAreaZoneDialog {
      get { return this.readyFishingAreaZoneDialog; }
    }
    private Subject<Unit> readyFishingAreaZoneDialog =
        new Subject<Unit>();

    public void ReadyFishingAreaZoneDialog() {
      this.readyFishingAreaZoneDialog.OnNext(Unit.Default);
    }


    // 釣り場選択: 釣り場の情報を表示
    public IObservable<long> OnShowZone {
      get { return this.showZone; }
    }
    private Subject<long> showZone = new Subject<long>();

    public void ShowZone(long areaId) {
      this.showZone.OnNext(areaId);
    }


    // 釣り場選択: 指定した釣り場の釣果を表示
    public IObservable<long> OnShowSeafoodInZone {
      get { return this.showSeafoodInZone; }
    }
    private Subject<long> showSeafoodInZone = new Subject<long>();

    public void ShowSeafoodInZone(long zoneId) {
      this.showSeafoodInZone.OnNext(zoneId);
    }


    // ダイアログ: 表示する
    public IObservable<FishingDialog> OnShowDialog {
      get { return this.showDialog; }
    }
    private Subject<FishingDialog> showDialog =
        new Subject<FishingDialog>();

    public void ShowDialog(FishingDialog dialog) {
      this.showDialog.OnNext(dialog);
    }

    // ダイアログ: 非表示にする
    public IObservable<Unit> OnHideDialog {
      get { return this.hideDialog; }
    }
    private Subject<Unit> hideDialog = new Subject<Unit>();

    public void HideDialog() {
      this.hideDialog.OnNext(Unit.Default);
    }

    // ダイアログ: 終了する
    public IObservable<Unit> OnCloseDialog {
      get { return this.closeDialog; }
    }
    private Subject<Unit> closeDialog = new Subject<Unit>();

    public void CloseDialog() {
      this.closeDialog.OnNext(Unit.Default);
    }

    // 現在いるゾーンID
    public ReactiveProperty<long> fishingZoneId =
        new ReactiveProperty<long>(DefaultFishingZoneId);

    // 選択中の釣りエサアイテムID
    public ReactiveProperty<long?> fishingBaitId =
        new ReactiveProperty<long?>();

    /// <summary>
    /// Looks the zone up from the service's stored fishing status on every read, not from
    /// fishingZoneId, and returns that zone's chapter.
    /// </summary>
    public long Chapter {
      get {
        FishingStatusEntity status = FishService.Instance.GetFishingStatus();
        return FishService.Instance.GetFishingZone(status.FishingZoneId).Chapter;
      }
    }

    /// <summary>
    /// Same lookup as Chapter, returning the zone's background resource id as the image path.
    /// </summary>
    public string BgImagePathByChapter() {
      FishingStatusEntity status = FishService.Instance.GetFishingStatus();
      return FishService.Instance.GetFishingZone(status.FishingZoneId).BackgroundResourceId;
    }

    // 装備中のエサ
    public GeServerAgent.Model.Entity.ViewModel.Item.FishingBaitEntity CurrentFishingBait {
      get {
        GeServerAgent.Model.Entity.ViewModel.Item.FishingBaitEntity baitEntity = null;
        // Returns null when no bait id is selected; otherwise asks FishService for the bait entity
        // again on each read.
        if (this.fishingBaitId.HasValue && this.fishingBaitId.Value != null) {
          baitEntity = FishService.Instance.GetFishingBait((long)this.fishingBaitId.Value);
        }

        return baitEntity;
      }
    }

    // 現在の釣り経験値
    public ReactiveProperty<long> fishingExp =
        new ReactiveProperty<long>(-1);
    /// <summary>
    /// Initialize and Finalize do nothing; state comes from the field initializers and from
    /// ReadPlayerFishingStatus.
    /// </summary>
    public override void Initialize(SceneModel model) {
    }
    public override void Finalize(SceneModel model) {
    }

    // プレイヤーの（前回からの）釣りの状態を取得
    public void ReadPlayerFishingStatus() {
      FishingStatusEntity status = FishService.Instance.GetFishingStatus();
      // With no stored status, every property falls back to a default: zone 1, no bait and zero
      // experience, replacing the initial -1.
      if (status == null) {
        this.fishingZoneId.Value = DefaultFishingZoneId;
        this.fishingBaitId.Value = null;
        this.fishingExp.Value = 0;
        return;
      }

      this.fishingZoneId.Value = status.FishingZoneId;
      // Setting null first makes the next assignment notify subscribers even when the stored bait
      // id equals the current one, because ReactiveProperty only publishes on a change; if the
      // stored id is also null, no second notification follows.
      this.fishingBaitId.Value = null;
      this.fishingBaitId.Value = status.FishingBaitId;
      this.fishingExp.Value = status.Exp;
    }

    /// <summary>
    /// Always returns the single FishingTutorialModel created together with this model.
    /// </summary>
    public FishingTutorialModel Tutorial {
      get { return _tutorial; }
    }

    // アニメーションを非表示にする
    public IObservable<Unit> OnOffBearsAnimation {
      get { return this.offBearsAnimation; }
    }
    private Subject<Unit> offBearsAnimation = new Subject<Unit>();

    public void OffBearsAnimation() {
      this.offBearsAnimation.OnNext(Unit.Default);
    }

    private FishingTutorialModel _tutorial = new FishingTutorialModel();
  }
}
