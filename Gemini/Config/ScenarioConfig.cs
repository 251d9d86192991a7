using UnityEngine;

namespace Gemini.Config
{
    /// <summary>
    /// シナリオの設定値を扱うクラス
    /// </summary>
    public class ScenarioConfig
    {
        /// <summary>
        /// ルビ書式
        /// </summary>
        public const string RUBY_FORMAT = @"【.*?\:.*?】";
        /// <summary>
        /// ルビ開始
        /// </summary>
        public const string RUBY_START = @"【";
        /// <summary>
        /// ルビ終了
        /// </summary>
        public const string RUBY_END = @"】";
        /// <summary>
        /// ルビ分割
        /// </summary>
        public const char RUBY_SPLIT = ':';

        /// <summary>
        /// 主人公表記文言
        /// バックログ再生成用に定数定義しておく
        /// </summary>
        public const string PLAYER_NAME = @"[[主人公]]";
        /// <summary>
        /// 主人公表記途中表示対応用ダミー文言
        /// </summary>
        public const string PLAYER_NAME_DUMMY = @"■■■■■";


        /// <summary>
        /// The value is fixed at 0.8 and does not depend on screen size.
        /// </summary>
        public static float BaseStandImageHeightRatio { get { return 0.8f; } }

        /// <summary>
        /// SelectUnitIcon のシナリオ上のインデックス
        /// </summary>
        public const int SelectUnitIconIndex = 0;

        /// <summary>
        /// SelectPresentIcon のシナリオ上のインデックス
        /// </summary>
        public const int SelectPresentIconIndex = 0;

        /// <summary>
        /// SelectEpisodePanel のシナリオ上のインデックス
        /// </summary>
        public const int SelectEpisodePanelIndex = 0;

        /// <summary>
        /// メッセージ表示速度MAX値
        /// </summary>
        public const float MessageSpeedMax = 0.08f;

        /// <summary>
        /// 選択肢の自動送り時の選択肢開始から最初の選択肢が選ばれるまでにかかる時間(秒)
        /// </summary>
        public const float ChoiceAutoWaitTime = 1.0f;

        /// <summary>
        /// 選択肢のスキップ送り時の選択肢開始から最初の選択肢が選ばれるまでにかかる時間(秒)
        /// </summary>
        public const float ChoiceSkipWaitTime = 0.2f;

        /// <summary>
        /// BGVのブレンドタイム（フェード時間）
        /// </summary>
        public const float BgvFadeTime = 0.5f;

        /// <summary>
        /// 会話シーン演出（キャラクターの同期発話など）で掴むメッセージ時間(秒)
        /// </summary>
        public const float TalkMessageWaitTime = 1.5f;

        /// <summary>
        /// キャラクタースロットの変更フェードタイム
        /// </summary>
        public const float CharacterSlotChangeFadetime = 0.1f;

        /// <summary>
        /// キャラクターのフェードタイム
        /// </summary>
        public const float CharacterFadeTime = 0.2f;

        /// <summary>
        /// マスクのアルファ値
        /// </summary>
        public const float MaskAlpha = 0.6f;

        /// <summary>
        /// 立ち絵の位置情報算出に使用する基準横幅サイズ
        /// </summary>
        public const float BaseScreenWidth = 1152;

        /// <summary>
        /// 立ち絵の位置情報算出に使用する基準高さサイズ
        /// </summary>
        public const float BaseScreenHeight = 648;

        /// <summary>
        /// シナリオコマンドjsonパース用のname情報
        /// </summary>
        public const string JsonTagName = "name";

        /// <summary>
        /// シナリオコマンドjsonパース用のscenario情報
        /// </summary>
        public const string JsonTagScenario = "scenario";

        /// <summary>
        /// 選択肢パネルアウトフェードの時間
        /// </summary>
        public const float ChoicePanelFadeoutTime = 0.35f;

        /// <summary>
        /// 選択肢パネルのフェードアウトスケーリング値(増加値)
        /// </summary>
        public const float ChoicePanelZoomInValue = 1.2f;

        /// <summary>
        /// 選択肢パネルのフェードアウトスケーリング値(収縮値)
        /// </summary>
        public const float ChoicePanelZoomOutValue = 0.5f;

        /// <summary>プレハブネームの設定 start</summary>
        private const string ScenarioMainDialog = "ScenarioMainDialog";
        /// <summary>
        /// The names below are listed again in ScenarioNameObjects, so a new prefab name needs
        /// adding in both places.
        /// </summary>
        private const string ScenarioMainDialogPanel = "ScenarioMainDialogPanel";
        private const string ScenarioYesNoDialog = "ScenarioYesNoDialog";
        private const string ScenarioYesNoDialogPanel = "ScenarioYesNoDialogPanel";
        private const string ScenarioCutinCanvas = "ScenarioCutinCanvas";
        private const string ScenarioMainBackgroundPanel = "ScenarioMainBackgroundPanel";
        private const string ScenarioMainButtonPanel = "ScenarioMainButtonPanel";
        private const string ScenarioMainCharacterStandPanel = "ScenarioMainCharacterStandPanel";
        private const string ScenarioMainChoicesPanel = "ScenarioMainChoicesPanel";
        private const string ScenarioMainCutinPanel = "ScenarioMainCutinPanel";
        private const string ScenarioMainFadePanel = "ScenarioMainFadePanel";
        private const string ScenarioMainLogPanel = "ScenarioMainLogPanel";
        private const string ScenarioMainMessageWindowPanel = "ScenarioMainMessageWindowPanel";
        private const string ScenarioMainEmotePlayer = "ScenarioMainEmotePlayer";

        /// <summary>
        /// プレハブをインスタンス化した際についてしまうクローン名
        /// </summary>
        private const string Clone = "(Clone)";

        /// <summary>
        /// This array is public and mutable; any code that holds it can change its entries.
        /// </summary>
        public static string[] ScenarioNameObjects = {
            ScenarioMainDialog
            ,ScenarioMainDialogPanel
            ,ScenarioYesNoDialog
            ,ScenarioYesNoDialogPanel
            ,ScenarioCutinCanvas
            ,ScenarioMainBackgroundPanel
            ,ScenarioMainButtonPanel
            ,ScenarioMainCharacterStandPanel
            ,ScenarioMainChoicesPanel
            ,ScenarioMainCutinPanel
            ,ScenarioMainFadePanel
            ,ScenarioMainLogPanel
            ,ScenarioMainMessageWindowPanel
            ,ScenarioMainEmotePlayer
        };

        /// <summary>プレハブネームの設定 end</summary>

        /// <summary>キャラクター立ち絵 start</summary>
        /// <summary>
        /// ベースとなる立ち絵位置を算出するpivot
        /// </summary>
        public static Vector2 BaseStandImagePivot = new Vector2(0.5f, 0.9f);

        /// <summary>
        /// 追加の立ち絵のアンカー位置
        /// </summary>
        public static Vector2 BaseExtraStandAnchorPos = new Vector2(-18f, 20.0f * RatioStandPositionY);

        /// <summary>キャラクター立ち絵 end</summary>

        public const string SummaryDefaultTitle = "確認";
        /// <summary>
        /// The line break comes from Environment.NewLine, so it differs between platforms (\r\n on
        /// Windows, \n elsewhere).
        /// </summary>
        public static readonly string SummaryDefaultDescription = $"シナリオをスキップします。{System.Environment.NewLine}よろしいですか？";

        /// <summary>
        /// 先読み枚数
        /// </summary>
        public static readonly int PreloadCount = 3;

        /// <summary>
        /// シナリオで表示するキャラクター画像情報を組み立てる
        /// </summary>
        /// <param name="unitId">ユニットID</param>
        /// <param name="variationNo">再臨</param>
        /// <returns>キャラクター画像情報</returns>
        public static string CombineUnitIdVariationNo(long unitId, int variationNo)
        {
            // The variation number is zero-padded to two digits: unit 1001, variation 3 gives
            // "1001_03". Values of 100 or more get three digits.
            return string.Format("{0}_{1}", unitId, variationNo.ToString("00"));
        }

        /// <summary>
        /// 横基準かどうか
        /// </summary>
        /// <returns>横基準ならtrue</returns>
        public static bool IsLargerThanWidth()
        {
          // RatioStandPositionX divides 1152 by the width while RatioStandPositionY divides 720
          // (not BaseScreenHeight, 648) by the height. Example: on 1920x1080, X = 0.6 and Y ≈
          // 0.667, so this is false.
          return RatioStandPositionX >= RatioStandPositionY;
        }

        /// <summary>
        /// 立ち絵を表示する際のサイズ判定
        /// </summary>
        /// <param name="w">横幅</param>
        /// <param name="h">高さ</param>
        /// <returns>表示サイズ</returns>
        public static Vector2 CalcImageSizeDelta(float w, float h)
        {
            if(IsLargerThanWidth())
            {
                // Both branches pass the arguments in the same order, so the returned x is
                // computed from w and y from h.
                return CalcSizeDelta(w, h, RatioStandPositionX);
            }
            else
            {
                return CalcSizeDelta(w, h, RatioStandPositionY);
            }
        }

        private static Vector2 CalcSizeDelta(float main, float sub, float mainRatio)
        {
            // Both sides are divided by the same ratio, so the aspect ratio is kept. Example: 576
            // / 0.6 = 960.
            return new Vector2(main / mainRatio, sub / mainRatio);
        }

        /// <summary>
        /// 横基準である際のポジション調整分用の基準比率を算出
        /// </summary>
        public static float RatioStandPositionX
        {
            get
            {
                // Read on every access, so it follows the current screen size. A screen width of 0
                // gives infinity.
                return BaseScreenWidth / Screen.width;
            }
        }

        /// <summary>
        /// 縦基準である際のポジション調整分用の基準比率を算出
        /// </summary>
        public static float RatioStandPositionY
        {
            get
            {
                // The reference here is 720, not BaseScreenHeight.
                return 720f / Screen.height;
            }
        }

        /// <summary>
        /// プレハブをインスタンス化した際についてしまうクローン名について、
        /// 文字列を結合する
        /// </summary>
        /// <param name="name">元の名前</param>
        /// <returns>クローン名を付けた名前</returns>
        public static string CombineCloneString(string name)
        {
            // This matches the name Unity gives to instantiated objects, e.g.
            // "ScenarioMainDialog(Clone)".
            return name + Clone;
        }
    }
}
