/*
 * Places a button prefab under this holder and configures it from serialized settings. The
 * designer-only guide image is made transparent, and the prefab chosen by the subclass is
 * instantiated as a child and initialized with the serialized color. Both its color label and its
 * lock label then receive the serialized text. Button, ChangeIntaractableButtonTextColor and
 * SetText all go through deployedButton, so Deploy must be called before any of them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// ボタンコンポーネントを格納するホルダーの基本クラス
    /// </summary>
    /// <typeparam name="ButtonType">ボタンコンポーネント クラス型</typeparam>
    public abstract class ButtonHolderBase<ButtonType> : MonoBehaviour
                                                      where ButtonType : ButtonBase
    {
        /// <summary>
        /// ボタン色
        /// </summary>
        [SerializeField]
        private ButtonColor buttonColor = default;

        /// <summary>
        /// テキスト
        /// </summary>
        [SerializeField]
        private string text = default;

        /// <summary>
        /// ガイド画像のデザイナー用Image
        /// </summary>
        [SerializeField]
        private Image guideImage = default;

        /// <summary>
        /// 生成されたボタンコンポーネント
        /// </summary>
        protected ButtonType deployedButton = default;

        /// <summary>
        /// ボタンのプレハブを取得する
        /// </summary>
        /// <returns>プレハブ</returns>
        protected abstract ButtonType GetButtonPrefab();

        /// <summary>
        /// ボタンのUIコンポーネント
        /// </summary>
        public Button Button { get { return this.deployedButton.Button; } }

        /// <summary>
        /// ボタンのデプロイ
        /// </summary>
        public Button Deploy(IDeployerComponent deployer)
        {
            this.guideImage.SetAlpha(0f);

            ButtonType prefab = this.GetButtonPrefab();

            // Each Deploy call instantiates another child and points deployedButton at that new
            // child.
            this.deployedButton = GameObject.Instantiate(prefab, this.transform);
            // Initialize must come before the text assignment, because Text resolves its label
            // from the color that Initialize stores.
            this.deployedButton.Initialize(buttonColor);
            this.deployedButton.Text.text             = this.text;
            // The lock label gets the same text, so the wording does not change when the button is
            // switched to Lock.
            this.deployedButton.DisabledText.text     = this.text;

            return this.deployedButton.Button;
        }

		/// <summary>
        /// ボタンのデプロイ
        /// </summary>
        public Button Deploy()
        {
            // Performs the same steps as the overload that takes a deployer.
            this.guideImage.SetAlpha(0f);

            ButtonType prefab = this.GetButtonPrefab();

            this.deployedButton = GameObject.Instantiate(prefab, this.transform);
            this.deployedButton.Initialize(buttonColor);
            this.deployedButton.Text.text             = this.text;
            this.deployedButton.DisabledText.text     = this.text;

            return this.deployedButton.Button;
        }

        /// <summary>
        /// 押下できるときのボタンの色を変えるときに使用
        /// </summary>
        /// <param name="color">色</param>
        public void ChangeIntaractableButtonTextColor( ButtonColor color )
        {
            this.deployedButton.ChangeIntaractableButtonTextColor( color );
        }

        /// <summary>
        /// ボタンのテキストを変更
        /// </summary>
        /// <param name="text">テキスト</param>
        public void SetText( string text )
        {
            // Text resolves from the last blue or red color, so while the lock label is showing,
            // this updates the hidden colored label rather than the lock label.
            this.deployedButton.Text.text = text;
        }
    }
}
