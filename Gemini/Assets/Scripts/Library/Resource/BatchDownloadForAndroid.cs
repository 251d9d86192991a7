/*
 * Downloads unit asset bundles, unit voices and listed files into local storage on Android, and
 * reports progress through an observable. TryDownload gets the entity from
 * BatchDownload.LoadBatchDownloadFileData and builds path lists from it. It sets the expected file
 * total on one shared DownloadStatus, then passes the lists in a fixed order to DirectDownload and
 * DownloadVoice. When IsWait is false, those helpers start each download, keep its task in
 * DownloadTask and count it in a completion callback, and WaitDownload drains the tasks at the
 * end. WaitDrawScreen spaces out progress pushes between files, and the finally block marks the
 * status finished even when a step throws.
 */
using GeServerAgent;
using GeServerAgent.Utility;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using Gemini;
using Gemini.Config;
using Gemini.Resource;
using Gemini.Resource.Sound;
using Gemini.Voice;
using GeServerAgent.Model.Entity.Define;

namespace Assets.Scripts.Library.Resource
{
    /// <summary>
    /// ダウンロード状況情報
    /// </summary>
    public class DownloadStatus
    {
        /// <summary>ダウンロードグループ数</summary>
        public int groupCount;
        /// <summary>現在ダウンロード中グループ</summary>
        public int currentGroupNumber;
        /// <summary>ダウンロードグループ内のファイル数</summary>
        public int currentGroupFileCount;
        /// <summary>ダウンロード完了ファイル数</summary>
        public int currentFileNumber;
        /// <summary>全ダウンロード完了フラグ</summary>
        public bool isFinish;
    }

    /// <summary>
    /// 端末ストレージにダウンロードを行います(Android専用)
    /// </summary>
    [Prefab("AssetBundle/BatchDownloadForAndroid", true)]
    class BatchDownloadForAndroid : SingletonMonoBehaviour<BatchDownloadForAndroid>
    {
        /// <summary>
        /// Each push within a run sends the same DownloadStatus instance, so subscribers see its
        /// fields change in place rather than getting snapshots.
        /// </summary>
        private Subject<DownloadStatus> progressValue = new Subject<DownloadStatus>();

        /// <summary>
        /// Replaced by a new object at the start of each TryDownload call, and null until the first
        /// call.
        /// </summary>
        private DownloadStatus _downloadStatus = null;
        public DownloadStatus CurrentDownloadStatus { get { return _downloadStatus; } }
        public IObservable<DownloadStatus> OnProgressValue { get { return progressValue; } }

        /// <summary>
        /// WaitDrawScreen adds Time.deltaTime to WaitScreenCount on each call and publishes
        /// progress once the sum passes this value; the counter is not reset between runs.
        /// </summary>
        private const float DrawScreenInterval = 2.0f;
        private float WaitScreenCount = 0;

        /// <summary>
        /// Compared by CheckAvailableStorage in the same decimal megabytes that AvailableStorageMB
        /// returns.
        /// </summary>
        private int RequiredAvailableStrageMB = 1000; // DL必要容量

        /// <summary>
        /// Holds downloads started while IsWait is false; TryDownload recreates it and WaitDownload
        /// empties it.
        /// </summary>
        private List<Task> DownloadTask;
        /// <summary>
        /// TryDownload overwrites this from its argument at start, and setting it during a run
        /// changes the mode for every file that comes after.
        /// </summary>
        public bool IsWaitDownLoad { set { IsWait = value; } }
        private bool IsWait = true;

        public long AvailableStorageMB
        {
            get
            {
                // Each read goes through JNI to android.os.StatFs for the volume that holds the
                // temporary cache path.
                AndroidJavaObject stat = new AndroidJavaObject("android.os.StatFs", Application.temporaryCachePath);
                var useSdkInt = new AndroidJavaClass("android.os.Build$VERSION").GetStatic<int>("SDK_INT");
                // When SDK_INT is 18 or higher, the long-returning StatFs methods are used; lower
                // levels use the int versions, widened to long here.
                bool isSdk18Earlier = (useSdkInt >= 18);
                long availableBlocks = isSdk18Earlier ? stat.Call<long>("getAvailableBlocksLong") : stat.Call<int>("getAvailableBlocks");
                long blockSize = isSdk18Earlier ? stat.Call<long>("getBlockSizeLong") : stat.Call<int>("getBlockSize");

                // Decimal megabytes: 2,000,000 free blocks of 4096 bytes give 8,192,000,000 bytes,
                // which divided by 1,000,000 is 8192.
                return ((availableBlocks * blockSize / (1000 * 1000)));
            }
        }

        public void ProgressValue(DownloadStatus downloadStatus)
        {
            progressValue.OnNext(downloadStatus);
        }

        /// <summary>
        /// async void, so callers cannot await it; the end of a run shows only as a pushed status
        /// with isFinish set to true.
        /// </summary>
        public async void TryDownload(bool isWait)
        {
            // Keeps the screen awake for the whole run. It is restored to the system setting when
            // the run ends, including when it fails.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            var assetBundleLoader = AssetBundleLoader.Instance;
            // Created before the try so the finally block can always set isFinish on it.
            _downloadStatus = new DownloadStatus();
            try
            {
            IsWait = isWait;
            DownloadTask = new List<Task>();

            // ダウンロードファイルリストの収集
            var entity = await BatchDownload.LoadBatchDownloadFileData();

            string vDefaultAssetBasePath = AssetBundleConfig.GetAssetBundleBasePath(AssetBundleConfig.AssetType.Default);
            string vAnimationAssetBasePath = AssetBundleConfig.GetAssetBundleBasePath(AssetBundleConfig.AssetType.Animation);

            List<string> unitVoiceFilePathList = new List<string>();
            List<string> defaultEncryptedAssetPathList = new List<string>();
            List<string> defaultAssetPathList = new List<string>();
            List<string> animationAssetPathList = new List<string>();

            // Each unit adds a stand bundle and an animation bundle for ranks 0 and 1, one emote
            // bundle, and one voice URL for each usable voice type whose URL is not empty. For
            // example, 3 units with 4 such voices queue 6 encrypted, 9 animation and 12 voice
            // paths.
            foreach (long unitId in entity.UnitIdArray)
            {
                int[] rankArray = { 0, 1 };
                foreach (int rank in rankArray)
                {
                    defaultEncryptedAssetPathList.Add(UnitImageConfig.GetStandAssetBundleName(unitId, rank));
                    animationAssetPathList.Add(SpineAnimationConfig.UnitAssetBundleName(unitId, rank));
                }

                animationAssetPathList.Add(EmoteResourceConfig.GetEmoteType2AssetBundleName(unitId));

                foreach (var voiceType in VoiceTypeEx.GetUsableList())
                {
                    var voicePath = VoiceConfig.GetVoiceAssetUrl(unitId.ToString(), voiceType);
                    if (!string.IsNullOrEmpty(voicePath)) { unitVoiceFilePathList.Add(voicePath); }
                }
            }

            // Adds up the files in every list of FilePathDictionary, for the progress total below.
            int groupFileCount = 0;
            foreach (var pair in entity.FilePathDictionary)
            {
                groupFileCount += pair.Value.Count;
            }

            _downloadStatus.currentFileNumber = 0;
            // The total includes voices that are already cached, because DownloadVoice also counts
            // those in currentFileNumber.
            _downloadStatus.currentGroupFileCount = defaultEncryptedAssetPathList.Count
                + defaultAssetPathList.Count
                + animationAssetPathList.Count
                + unitVoiceFilePathList.Count
                + groupFileCount; // ダウンロード必要ファイル数
            ProgressValue(_downloadStatus);

            await TaskUtil.Delay(1);

            // ダウンロードの順序は流用時のアセットに依存した形となる。

            // 暗号化アセットDL
            foreach (var assetPath in defaultEncryptedAssetPathList)
            {
                // In waiting mode each download finishes before the next one starts; otherwise the
                // call only starts it.
                await DirectDownload(assetPath, AssetBundleLoader.AssetType.Default, true);

                await WaitDrawScreen();
            }

            // 暗号化無しアセット
            foreach (var assetPath in defaultAssetPathList)
            {
                await DirectDownload(assetPath, AssetBundleLoader.AssetType.Default, false);

                await WaitDrawScreen();
            }

            // 暗号化無しアセット
            foreach (var assetPath in animationAssetPathList)
            {
                await DirectDownload(assetPath, AssetBundleLoader.AssetType.Animation, false);

                await WaitDrawScreen();
            }

            // バッチDL無しVoiceToファイル
            var voiceManager = VoiceManager.Instance;
            foreach (var path in unitVoiceFilePathList)
            {
                await DownloadVoice(voiceManager, path);

                await WaitDrawScreen();
            }

            // バッチDLファイル
            foreach (var pair in entity.FilePathDictionary)
            {
                foreach (var filePath in pair.Value)
                {
                    // These listed files are downloaded with a null asset type.
                    await DirectDownload(filePath, null, false);
                    await WaitDrawScreen();
                }
            }

            // Waits for the downloads started without waiting, so currentFileNumber is final
            // before the last push.
            await WaitDownload();

            ProgressValue(_downloadStatus);
            await TaskUtil.Delay(100); // 途中で ERROR "File read failed" が出るのを防ぐ。表示は適当
            }
            finally
            {
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
                // Observers see completion even when the list load or a download threw; in that
                // case currentFileNumber stays below currentGroupFileCount.
                _downloadStatus.isFinish = true;
                ProgressValue(_downloadStatus);
            }
        }

        public bool CheckAvailableStorage()
        {
            // Passes when the free space is at least RequiredAvailableStrageMB, so exactly equal
            // counts as enough.
            if (RequiredAvailableStrageMB <= AvailableStorageMB) return true;
            else return false;
        }

        /// <summary>
        /// Called after every file, so the counter grows by one frame's deltaTime per call, not by
        /// real elapsed time. At 0.016 s per frame, the 126th call gives 2.016, which passes 2.0,
        /// so progress is pushed and the method yields.
        /// </summary>
        public async Task WaitDrawScreen()
        {
            WaitScreenCount += Time.deltaTime;
            if (WaitScreenCount > DrawScreenInterval)
            {
                WaitScreenCount = 0;
                ProgressValue(_downloadStatus);
                await TaskUtil.Delay(1);
            }
        }

        public async Task WaitDownload()
        {
            // Finished tasks are removed first, and if none remain the loop does not run.
            DownloadTask.RemoveAll(dl => dl.IsCompleted);
            while (DownloadTask.Count > 0)
            {
                // WhenAny returns the first task to finish, faulted ones included, without
                // rethrowing its exception; that task is removed and the wait repeats until the
                // list is empty.
                var dl = await Task.WhenAny(DownloadTask);
                DownloadTask.Remove(dl);

                await WaitDrawScreen();
            }
        }

        async Task DownloadVoice(VoiceManager voiceManager, string path)
        {
            // A voice already in the local cache is counted as done without downloading, which
            // keeps the count in step with the total.
            if (voiceManager.HasLocalCache(path))
            {
                await WaitDrawScreen();
                _downloadStatus.currentFileNumber += 1;
                return;
            }

            if (IsWait)
            {
                await voiceManager.DownloadToLocalCache(path);

                _downloadStatus.currentFileNumber += 1;
                return;
            }

            // In non-waiting mode the count goes up in the completion callback, so progress shows
            // finished downloads, not started ones.
            var dl = voiceManager.DownloadToLocalCache(path, () => 
            {
                _downloadStatus.currentFileNumber += 1;
            });

            DownloadTask.Add(dl);
        }

        // アセットロードを行わず直接ダウンロード
        async Task DirectDownload(string filePath, AssetBundleLoader.AssetType? assetType, bool encrypted)
        {
            if (IsWait)
            {
                await AssetBundleLoader.Instance.DirectDownload(filePath, assetType, encrypted);
                _downloadStatus.currentFileNumber += 1;
                return;
            }

            // Same pattern as DownloadVoice: WaitDownload tracks the task and its callback counts
            // it.
            var dl = AssetBundleLoader.Instance.DirectDownload(filePath, assetType, encrypted, () => 
            {
                _downloadStatus.currentFileNumber += 1;
            });
            DownloadTask.Add(dl);
        }

    }
}
