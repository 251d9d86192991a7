/*
 * Drives a collapsible list section made of three parts: a Toggle whose isOn means folded, a title
 * area that switches between one title text and a left/right pair, and a content RectTransform
 * whose children are stacked vertically. Toggle changes go through OnValueChanged, which swaps the
 * icon sprite and animates the content's Y scale. DoLayout recomputes the content height from its
 * children, then sizes this object and its LayoutElement from the scaled content plus the toggle.
 * Once an animation handle exists, Update runs DoLayout every frame, so the outer height follows
 * the changing scale.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using static Gemini.CurveUtil;
using Gemini.UI.Anim;

namespace Gemini
{
	/// <summary>
	/// Awake and Update also run in the editor, so the stacked layout is applied while editing.
	/// </summary>
	[ExecuteInEditMode]
	public class FoldableList : MonoBehaviour
	{
		[SerializeField]
		private Text titleText;

		[SerializeField]
		private Text titleTextLeft;

		[SerializeField]
		private Text titleTextRight;

		[SerializeField]
		private Toggle toggle;

		[SerializeField]
		private Image toggleImage;

		[SerializeField]
		private Sprite onSprite;

		[SerializeField]
		private Sprite offSprite;

		[SerializeField]
		private RectTransform content;

		[SerializeField]
		private int spacing;

		[SerializeField]
		private float foldingTime = 0.1f;

		public RectTransform Content
		{ get { return this.content; } }

		/// <summary>
		/// SetToggleSize places the content at this value minus the new toggle height, and DoLayout
		/// treats a content offset of exactly minus this value differently.
		/// </summary>
		private const int TOGGLE_BASE_SIZE = 53;

		/// <summary>
		/// OnValueChanged disposes the previous handle before starting a new tween, so the old
		/// tween stops. Nothing in the shown code sets it back to null, so after the first tween
		/// Update keeps laying out every frame.
		/// </summary>
		private IDisposable anim;

		private void Awake()
		{
			// Toggle値の変更時の動作を登録
			this.toggle.onValueChanged.AddListener((bool isOn) =>
			{
				// Runs on every isOn change, including the ones made by Fold, Expand and
				// OnFoldedStartSetting.
				this.OnValueChanged(isOn);
			});

			// レイアウトを調整する
			this.DoLayout();
		}

		// --------------------------------------------------
		// public
		// --------------------------------------------------

		/// <summary>
		/// 折りたたみリストのタイトル名を変更する
		/// </summary>
		/// <param name="title"></param>
		public void SetTitle(string title)
		{
			this.titleText.text = title;
		}

		/// <summary>
		/// 折りたたみリストのタイトル名を変更する
		/// </summary>
		/// <param name="title"></param>
		public void SetLeftTitle(string title)
		{
			this.titleTextLeft.text = title;
		}

		/// <summary>
		/// 折りたたみリストのタイトル名を変更する
		/// </summary>
		/// <param name="title"></param>
		public void SetRightTitle(string title)
		{
			this.titleTextRight.text = title;
		}

		/// <summary>
		/// 折りたたみを行います。
		/// </summary>
		public void Fold()
		{
			// Folded is stored as isOn being true. Assigning a different value fires
			// onValueChanged and starts the animation; assigning the current value does nothing.
			this.toggle.isOn = true;
		}

		/// <summary>
		/// 折りたたみを解除します。
		/// </summary>
		public void Expand()
		{
			this.toggle.isOn = false;
		}

		/// <summary>
		/// 折りたたみ状態であるかを取得します。
		/// </summary>
		/// <returns></returns>
		public bool IsFolded()
		{
			return this.toggle.isOn;
		}

		/// <summary>
		/// トグルのサイズを指定する
		/// </summary>
		/// <param name="sizeDelta"></param>
		public void SetToggleSize(Vector2 sizeDelta)
		{
			// サイズを変更する
			var toggleRectTransform = this.toggle.gameObject.transform as RectTransform;
			// The width delta is zeroed so the toggle's width follows its anchors, and only the
			// height is taken from sizeDelta.
			toggleRectTransform.sizeDelta = new Vector2(0, sizeDelta.y);

			// 要素を表示する位置を調整する
			var contentRectTransform = this.Content.gameObject.transform as RectTransform;
			var position = contentRectTransform.anchoredPosition;
			// Shifts the content by how far the toggle differs from its base size. For example, a
			// toggle height of 40 puts the content at 53 - 40 = 13.
			position.y = TOGGLE_BASE_SIZE - sizeDelta.y;
			contentRectTransform.anchoredPosition = position;

			// 全体のサイズを調整する
			var rectTransform = this.gameObject.transform as RectTransform;
			rectTransform.sizeDelta = sizeDelta;


		}

		/// <summary>
		/// タイトル表示設定
		/// </summary>
		public void ChangeTitleView()
		{
			// The pair gets the single title's old active state, so each call swaps which set is
			// visible.
			var isTitleShown = this.titleText.gameObject.activeSelf;

			this.titleText.gameObject.SetActive(!isTitleShown);
			this.titleTextLeft.gameObject.SetActive(isTitleShown);
            this.titleTextRight.gameObject.SetActive(isTitleShown);
		}

		public bool IsLeftAndRightTitleView()
		{
			return !this.titleText.gameObject.activeSelf;
		}

		/// <summary>
		/// Only the titles currently shown get the new size, so after a later ChangeTitleView the
		/// other set still has its old size.
		/// </summary>
		public void SetToggleTextFontSize(int fontSize)
		{
			if( this.titleText.gameObject.activeSelf )
			{
				this.titleText.fontSize = fontSize;
			}
			else
			{
				this.titleTextLeft.fontSize = fontSize;
                this.titleTextRight.fontSize = fontSize;
            }
		}

		private void OnValueChanged(bool isFolded)
		{
			// Folded shows offSprite and expanded shows onSprite.
			this.toggleImage.sprite = isFolded?offSprite:onSprite;

			if (this.anim != null) { this.anim.Dispose(); }

			if ( isFolded )
			{
				// Folding scales only Y down to 0. When the tween emits, the content is hidden and
				// the layout runs again.
				this.anim = this.content.Anim().ScaleTo(new Vector2(1, 0), this.foldingTime,
													 Easing.CubicEaseInOut).Subscribe((_) =>
				{
					// 一部のリストのContentは折りたたみ状態に見えないので、
					// 非アクティブにして非表示にする
					this.content.gameObject.SetActive(false);

					this.DoLayout();
				});
			}
			else
			{
				// The content is reactivated before scaling up, so its children are visible while
				// they grow.
				this.content.gameObject.SetActive(true);
				this.anim = this.content.Anim().ScaleTo(new Vector2(1, 1), this.foldingTime,
													 Easing.CubicEaseInOut).Subscribe((_) =>
				{
					this.DoLayout();
				});
			}
		}

		/// <summary>
		/// タイトル折りたたみ初期化作業
		/// </summary>
		public void OnFoldedStartSetting()
		{
			// Folds without a visible transition: sets isOn, swaps the sprite, hides the content,
			// and runs a zero-length scale to Y 0 whose callback lays out.
			this.toggle.isOn = true;

			this.toggleImage.sprite = this.offSprite;

			// 一部のリストのContentは折りたたみ状態に見えないので、
			// 非アクティブにして非表示にする
			this.content.gameObject.SetActive(false);
			this.anim = this.content.Anim().ScaleTo(new Vector2(1, 0), 0, Easing.CubicEaseInOut).Subscribe((_) =>
			{
				this.DoLayout();
			});
		}

		/// <summary>
		/// レイアウトします。
		/// </summary>
		public void DoLayout()
		{
			RectTransform rc = this.GetComponent<RectTransform>();

			int contentHeight = 0;
			// Stacks children top to bottom, each pinned to the top edge, stretched to full width
			// and placed below the running height. For example, heights 40 and 60 with spacing 10
			// land at y 0 and -50, and the running total is 40 + 10 + 60 + 10 = 120, trimmed to
			// 110 below.
			foreach (RectTransform rect in this.content.transform)
			{
				rect.pivot = new Vector2(0, 1.0f);
				rect.anchorMin = new Vector2(0, 1.0f);
				rect.anchorMax = new Vector2(1.0f, 1.0f);
				rect.anchoredPosition = new Vector2(0, -contentHeight);
				rect.sizeDelta = new Vector2(0, rect.sizeDelta.y);

				// Heights are truncated to int, so each child's fractional height is dropped.
				contentHeight += (int)rect.rect.height + this.spacing;
			}

			// 子が一つも存在しない場合を除いて最後の子の下にスペースが入るのを無くすため
			// サイズ調整を行う
			if (this.content.transform.childCount > 0)
			{
				contentHeight -= this.spacing;
			}

			content.SetHeight(contentHeight);

			// Multiplying by the Y scale lets the outer height shrink with the fold animation. At
			// scale 0 only the toggle height remains.
			var height = this.content.rect.height * this.content.localScale.y +
						 this.toggle.GetComponent<RectTransform>().rect.height;
			// 折りたたみ状態ではない(リストが開いているとき)
			if (!this.IsFolded())
			{
				// 8でトグルから要素が出現するTransformの最終値
				if (-this.content.anchoredPosition.y != TOGGLE_BASE_SIZE)
				{
					// With the SetToggleSize example, content at y 13 gives -13, which is not 53,
					// so the height shrinks by 13 - 8 = 5.
					height -= this.content.anchoredPosition.y - 8;
				}
			}

			rc.SetHeight(height);

			var le = this.GetComponent<LayoutElement>();
			// Needs a LayoutElement on the same object; a parent layout group reads
			// preferredHeight.
			le.preferredHeight = height;
		}

		/// <summary>
		/// Contentの子全てを削除するメソッド
		/// </summary>
		public void Clear()
		{
			foreach (Transform child in this.Content.transform)
			{
				// Destroy is deferred to the end of the frame, so a DoLayout in the same frame
				// still counts the removed children.
				Destroy(child.gameObject);
			}
		}

		private void Update()
		{
			// アニメーションが行われている場合
			if (this.anim != null)
			{
				// Keeps the outer height in step with the animated content scale.
				this.DoLayout();
			}
		}
	}
}
