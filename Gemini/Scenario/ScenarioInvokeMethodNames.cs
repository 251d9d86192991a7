using UnityEngine;

namespace Gemini.Scenario
{
    /// <summary>
    /// シナリオからのメソッド呼び出しで使用する MethodName 定数
    /// </summary>
    public class ScenarioInvokeMethodNames {
        /// <summary>
        /// メダルボード画面
        /// </summary>
        public const string BattleMedalBoard = "SendMedalBoardCanvasToScenario";

        /// <summary>
        /// ガチャボタン表示
        /// </summary>
        public const string HomeFooterGachaButton = "SendFooterGachaButtonToScenario";

        /// <summary>
        /// ログインボーナスロード
        /// </summary>
        public const string HomeLoadLoginBonus = "LoadLoginBonus";

        /// <summary>
        /// ホーム画面のミッションボタンタップ
        /// </summary>
        public const string HomePanelMission = "SendHomePanelMissionButtonToScenario";

        /// <summary>
        /// ホーム画面のフッターユニットボタンタップ
        /// </summary>
        public const string HomeFooterUnitButton = "SendFooterUnitButtonToScenario";

        /// <summary>
        /// ガチャ画面のチュートリアルガチャが「ジェム」タブへ切り替わった通知
        /// </summary>
        public const string GachaSwitchGemTab = "OnSwitchGemTab";

        /// <summary>
        /// ガチャ画面のジェム10連ガチャボタン
        /// </summary>
        public const string GachaGemMultiButton = "SendGemMultiGachaButtonToScenario";

        /// <summary>
        /// ガチャ画面の料金確認画面OKボタンタップ
        /// </summary>
        public const string GachaConfirmationOkButton = "SendGachaConfirmationDialogPanelOkButtonToScenario";

        /// <summary>
        /// ガチャ演出画面アンデプロイ時の処理
        /// </summary>
        public const string GachaAnimationUndeployed = "SetUndeployedGachaAnimationPanel";

        /// <summary>
        /// ガチャ結果画面のCLOSEボタンタップ
        /// </summary>
        public const string GachaResultCloseButton = "SendCloseButtonToScenario";
    }
}
