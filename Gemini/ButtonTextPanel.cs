namespace Gemini
{
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// Text付きButton表示のかんたんパネル
	/// </summary>
	public class ButtonTextPanel : MonoBehaviour
	{
		/// <summary>
		/// Button
		/// </summary>
		[SerializeField]
		private Button button;

		/// <summary>
		/// Button Text
		/// </summary>
		[SerializeField]
		private Text buttonText;

		/// <summary>
		/// Button
		/// </summary>
		public Button Button { get { return this.button; } }

		/// <summary>
		/// Button Text
		/// </summary>
		public Text ButtonText { get { return this.buttonText; } }
	}
}
