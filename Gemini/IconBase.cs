/*
 * Base class for the game's icons. It holds the serialized button and selection frame, tracks
 * whether the icon is selected, and drives the frame sprite. Other selection visuals are left to
 * subclasses through OnSelect and OnUnselect. Dispose removes click listeners and destroys the
 * GameObject, and GetSelectedColor combines selection and interactable state into one tint for
 * subclasses.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Gemini.Resource.Cache;

namespace Gemini
{
	/// <summary>
	///  ゲーム中に表示されるアイコン系UI基底
	/// </summary>
	public abstract class IconBase : MonoBehaviour, IIconData, System.IDisposable
	{
		/// <summary>
		/// Multiplied channel by channel in GetSelectedColor, so these act as tint factors.
		/// </summary>
		private static Color SelectedColor = new Color(0.32f, 0.32f, 0.32f, 1.00f);
		protected static Color UnselectedColor = new Color(1f, 1f, 1f, 1f);
		protected static Color DisabledColor = new Color(0.5f, 0.5f, 0.5f, 1);


		[SerializeField]
		protected Button iconButton;

		[SerializeField]
		protected Image selectedImage;


		/// <summary>
		/// アイコンにアタッチされているボタン変数
		/// </summary>
		public Button button
		{
			// Looks up the Button on this GameObject on every access. This is separate from the
			// serialized iconButton field.
			get { return gameObject.GetComponent<Button>(); }
		}

		public Button IconButton
		{
			get { return this.iconButton; }
		}


		/// <summary>
		/// ボタン(操作)のON/OFFを切り替えます.
		/// </summary>
		/// <param name="enable">true:ON/false:OFF</param>
		public void ButtonEnable(bool enable)
		{
			// Toggles the enabled flag of that component rather than interactable.
			button.enabled = enable;
		}


		/// <summary>
		/// true:選択時に強調表示させたいフレームを表示する
		/// </summary>
		public bool UseFrameOnSelect { get; set; }

		/// <summary>
		/// true:選択時に表示する横長のフレームを表示する
		/// </summary>
		public bool UseWideFrameOnSelect { get; set; }

		/// <summary>
		/// アイコンのバインドを解除します.
		/// </summary>
		public virtual void UnBind()
		{
			if (iconButton != null) {
				// RemoveAllListeners clears every runtime listener on the click event, not
				// only those added here.
				iconButton.onClick.RemoveAllListeners();
			}
		}

		/// <summary>
		/// Disposeして、GameObjectを破棄する
		/// </summary>
		public virtual void Dispose() {
			UnBind();
			// After destruction, Unity's overloaded equality makes this compare equal to null, so
			// a second Dispose skips Destroy.
			if (this != null) {
				Destroy(gameObject);
			}
		}

		/// <summary>
		/// 何番目に選択されたかを保持するための変数(0スタート)
		/// </summary>
		public virtual int SelectedOrder { get; set; } = 0;
				
		/// <summary>
		/// 選択状態フラグ
		/// </summary>
		public bool IsSelected { get; private set; }

		/// <summary>
		/// アイコンを選択状態にする
		/// </summary>
		public void Select()
		{
			IsSelected = true;
			
			// The frame is shown only when a frame mode is on and the image is assigned. Both
			// modes set the same sliced atlas sprite.
			if (UseFrameOnSelect || UseWideFrameOnSelect) {
				if (null != selectedImage) {
					// 横長強調フレーム
					if (UseWideFrameOnSelect) {
						selectedImage.sprite = SpriteAtlasCache.Instance.IconAtlas.GetSprite("areamap_select_areamapselect_areamapselect");
						selectedImage.type = Image.Type.Sliced;
					}
					else {
						selectedImage.sprite = SpriteAtlasCache.Instance.IconAtlas.GetSprite("areamap_select_areamapselect_areamapselect");
						selectedImage.type = Image.Type.Sliced;
					}
					selectedImage.gameObject.SetActive(true);
				}
			}
			
			// OnSelect runs after IsSelected is already true.
			OnSelect();
		}

		/// <summary>
		/// アイコンを選択解除状態にする
		/// </summary>
		public void Unselect()
		{
			if (UseFrameOnSelect || UseWideFrameOnSelect) {
				if (null != selectedImage) {
					selectedImage.gameObject.SetActive(false);
					selectedImage.sprite = null;
				}
			}

			// OnUnselect runs while IsSelected is still true, and the flag is cleared afterwards.
			OnUnselect();
			IsSelected = false;
		}
		
		protected abstract void OnSelect();

		protected abstract void OnUnselect();

		/// <summary>
		/// Selected and interactable gives (0.32, 0.32, 0.32, 1). Unselected but not interactable
		/// gives (0.5, 0.5, 0.5, 1), and selected but not interactable gives (0.16, 0.16, 0.16, 1).
		/// </summary>
		protected Color GetSelectedColor(bool selected) {
			return (selected
				? SelectedColor
				: UnselectedColor)
				   * (IconButton.interactable
					   ? Color.white
					   : DisabledColor);
		}
	}
}
