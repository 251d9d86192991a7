/*
 * Shows one ability badge on a unit icon, either at the top-left or at the bottom, and cycles
 * through the unit's abilities with a fade. Refresh(unit, positionType) only stores the unit and
 * position, clears old state and hides both backgrounds. The next LateUpdate parses the unit into
 * a list of ability params, takes the first as current and the following one as next, applies
 * sprite and text, and sets every faded graphic to alpha zero. The instance registers itself with
 * UnitAbilityFadeTimeManager while enabled. SetNextData, SetParamNextGraphicList and
 * UpdateAbilityAnimation step the index around the list and apply alpha to the graphics in the
 * current fade list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gemini.Resource;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Gemini
{
	/// <summary>
	/// ユニットアイコンのアビリティを表示。
	/// </summary>
	public class UnitIconShowAbility : MonoBehaviour
	{
		/// <summary>
		/// 登録区分
		/// </summary>
		public enum RegistrationType
		{
			Subscribe,
			Unsubscribe
		}
		#region private

		/// <summary> アイコンアトラス </summary>
		[SerializeField]
		private SpriteAtlas iconAtlas;

		[SerializeField]
		private Image leftUpBg;
		[SerializeField]
		private Image leftUpAbilityImage;

		[SerializeField]
		private Image bottomBg;
		[SerializeField]
		private Image bottomAbilityImage;
		[SerializeField]
		private Text bottomAbilityText;

		/// <summary> 左上の背景のスケール計算に使う基準のアイコン幅 </summary>
		private static readonly float baseIconWidth = 117f;

		/// <summary>
		/// ボトムのテキストのGraphicのリスト
		/// </summary>
		private List<Graphic> bottomTextGraphics = new List<Graphic>();

		/// <summary>
		/// ユニットアイコンアビリティパラメータのリスト
		/// アイコンが表示されているかどうかに関わらず全て表示する。
		/// LateUpdateされた時に行動可能なリストを表示する。
		/// </summary>
		private List<UnitAbilityIconParam> _unitIconAbilityParamList = new List<UnitAbilityIconParam>();

		/// <summary>
		/// 	ユニットアビリティの情報を分析するクラス
		// 	UnityEntityからIconに表示するアビリティのセリフや画像の情報を取ることができる
		// 	アビリティの表示を変えたいアイコンごとに生成する。
		/// </summary>
		private UnitAbilityIconBattleMapParser _unitAbilityParser = null;

		/// <summary>
		/// 現在表示されているアビリティのインデックス
		/// </summary>
		private int _index;

		/// <summary> 表示区分 </summary>
		private UnitAbilityIconPositionType _positionType;

		/// <summary>
		/// 画像をフェードさせる対象のGraphicのリスト。
		/// </summary>
		private List<Graphic> _fadeGraphicList = new List<Graphic>();

		/// <summary>
		/// Only stored by SetAnimationState and read back through AnimationState; nothing in this
		/// class branches on it.
		/// </summary>
		private UnitAbilityFadeTimeManager.AnimationState _animationState;

		/// <summary>
		/// Read in LateUpdate, where DoNotFade with at most one ability at LeftUp keeps the badge
		/// fully opaque.
		/// </summary>
		private UnitAbilityIconFadeMode _fadeMode;

		/// <summary>
		/// Set in OnDestroy and exposed through IsDestroyed.
		/// </summary>
		private bool _isDestroyed = false;

		/// <summary> 起動時にロードする条件を登録したもの </summary>
		private IDisposable _onEnableLoadStream = null;

		#endregion

		#region public

		/// <summary> 左上背景の座標変換 </summary>
		public RectTransform LeftUpBgRectTransform { get { return leftUpBg.rectTransform; } }

		/// <summary> アイコン表示位置区分プロパティ </summary>
		public UnitAbilityIconPositionType PositionType { get { return _positionType; } }

		/// <summary>
		/// 今のアイコンの状態を表す
		/// Colorとトランスフォームの位置や大きさの情報を持つ
		/// </summary>
		public UnitAbilityIconParam AbilityNow { get; private set; }

		/// <summary>
		/// 次に出現するアイコンのパラメータ
		/// 濃度やトランスフォームの情報を持つ
		/// </summary>
		public UnitAbilityIconParam AbilityNext { get; private set; }

		/// <summary>
		/// アニメーションの状態
		/// </summary>
		/// <value>The animation state.</value>
		public UnitAbilityFadeTimeManager.AnimationState AnimationState { get { return _animationState; } }

		public void SetAnimationState(UnitAbilityFadeTimeManager.AnimationState animationState)
		{
			_animationState = animationState;
		}

		public void SetFadeMode(UnitAbilityIconFadeMode mode)
		{
			_fadeMode = mode;
		}

		private void Start()
		{
			// OnEnable runs before Start, so on first activation the manager receives Subscribe
			// for this instance twice.
			RegistrationAbilityAnimation(RegistrationType.Subscribe);
		}

		private void OnEnable()
		{
			RegistrationAbilityAnimation(RegistrationType.Subscribe);
		}

		private void OnDisable()
		{
			RegistrationAbilityAnimation(RegistrationType.Unsubscribe);
		}

		public bool IsDestroyed { get { return _isDestroyed; } }

		private void OnDestroy()
		{
            _isDestroyed = true;
			// The flag is set before unregistering, so IsDestroyed already reports true during the
			// Unsubscribe call.
			RegistrationAbilityAnimation(RegistrationType.Unsubscribe);
		}

		private void RegistrationAbilityAnimation(RegistrationType type)
		{
			switch (type)
			{
				case RegistrationType.Subscribe:
					SingletonMonoBehaviour<UnitAbilityFadeTimeManager>.Instance.SubscribeUnitIconShowAbilityList(this);
					break;
				// Any value other than Subscribe unregisters.
				default:
					SingletonMonoBehaviour<UnitAbilityFadeTimeManager>.Instance.UnsubscribeUnitIconShowAbilityList(this);
					break;
			}

		}

		/// <summary>
		/// 左側の背景のスケールを変更
		/// </summary>
		/// <param name="width"></param>
		public void SetLeftUpScale(float width)
		{
			// The scale is relative to a 117-wide icon, e.g. width 58.5 gives scale 0.5 and width
			// 117 gives 1.
			var scale = width / baseIconWidth;
			LeftUpBgRectTransform.localScale = Vector3.one * scale;
		}

		/// <summary>
		/// 表示中のアビリティパラメータを指定にする
		/// </summary>
		/// <param name="targetAbility">Target ability.</param>
		private void SetAbilityParamNow(UnitAbilityIconParam targetAbility)
		{
			AbilityNow = targetAbility;
		}

		/// <summary>
		/// 次に表示されるアビリティパラメータを指定にする
		/// </summary>
		/// <param name="targetAbility">Target ability.</param>
		private void SetAbilityParamNext(UnitAbilityIconParam targetAbility)
		{
			AbilityNext = targetAbility;
		}

		/// <summary>
		/// 外部クラスから使われる部分。
		/// 一番最初に表示されるべき値をセットするメソッド
		/// SetAnimationStateとセットで呼ばれる
		/// </summary>
		/// <param name="animationVal">Animation value.</param>
		public void UpdateAbilityAnimation(float animationVal)
		{
			// The check also switches the two backgrounds on or off to match _positionType; for
			// None the alpha is left untouched.
			if (!IsVisibleAbilityIcon())
			{
				return;
			}

			// A LeftUp badge whose sprite is missing stays invisible whatever animationVal is.
			if (leftUpAbilityImage.sprite == null && _positionType == UnitAbilityIconPositionType.LeftUp)
			{
				SetAlpha(0);
				return;
			}

			SetAlpha(animationVal);
		}

		/// <summary>
		/// 指定された明るさでアイコンを絞る
		/// </summary>
		/// <param name="alpha">Alpha.</param>
		private void SetAlpha(float alpha)
		{
			// Only alpha is replaced, so RGB set through SetColor is kept.
			foreach (var item in _fadeGraphicList)
			{
				var color = item.color;
				color.a = alpha;
				item.color = color;
			}
		}

		/// <summary>
		/// 現在表示中のアビリティアイコンのパラメータを反映させる
		/// </summary>
		private void InitializeAbilityParam()
		{
			var changeParam = AbilityNow;
			// With no current param, the sprites and text keep their previous values, but the fade
			// list is still rebuilt below.
			if (changeParam != null)
			{
				switch (_positionType)
				{
					case UnitAbilityIconPositionType.LeftUp:
						// The sprite is looked up by name in the atlas, and SetNativeSize resizes
						// the image to that sprite.
						leftUpAbilityImage.sprite = iconAtlas.GetSprite(changeParam.SpriteName);
						leftUpAbilityImage.SetNativeSize();
						break;
					case UnitAbilityIconPositionType.Bottom:
						bottomAbilityImage.sprite = iconAtlas.GetSprite(changeParam.SpriteName);
						bottomAbilityImage.SetNativeSize();
						bottomAbilityText.text = changeParam.ParamLabel;
						break;
				}

			}
			SetFadeGraphicList(changeParam);
		}

		/// <summary>
		/// 次に表示されるアイコンのアビリティの値に合わせて、フェードさせるグラフィックを設定
		/// </summary>
		public void SetParamNextGraphicList()
		{
			SetFadeGraphicList(GetNextParam());
		}

		/// <summary>
		/// 画像の濃度を変えるGraphicをリストに追加していく
		/// </summary>
		/// <param name="tartgetParam"></param>
		private void SetFadeGraphicList(UnitAbilityIconParam tartgetParam)
		{
			List<Graphic> resultList = new List<Graphic>();
			// The list depends on _positionType alone; for None it stays empty, so SetAlpha then
			// changes nothing.
			switch (_positionType)
			{
				case UnitAbilityIconPositionType.LeftUp:
					resultList.Add(leftUpBg);
					resultList.Add(leftUpAbilityImage);
					break;
				case UnitAbilityIconPositionType.Bottom:
					resultList.Add(bottomBg);
					resultList.Add(bottomAbilityImage);
					// bottomTextGraphics holds every Graphic component on the text's GameObject,
					// so the label fades together with its image.
					resultList.AddRange(bottomTextGraphics);
					break;
			}
			SetFadeGraphicList(resultList);
		}

		/// <summary>
		/// 画像の濃度を変えるGraphicをリストに追加していく
		/// </summary>
		/// <param name="graphics"></param>
		private void SetFadeGraphicList(List<Graphic> graphics)
		{
			// The previous list is replaced, not extended.
			_fadeGraphicList = graphics;
		}

		/// <summary>
		/// ユニットアイコンアビリティを表示するかどうか
		/// RefreshかUpdateAbilityAnimationで呼ばれる
		/// </summary>
		/// <returns><c>true</c>, if a bilitty icon was visibled, <c>false</c> otherwise.</returns>
		private bool IsVisibleAbilityIcon()
		{
			var leftUpActive = _positionType == UnitAbilityIconPositionType.LeftUp;
			// SetActive is only called when the active state actually differs.
			if (leftUpBg.gameObject.activeSelf != leftUpActive)
			{
				leftUpBg.gameObject.SetActive(leftUpActive);
			}
			var bottomActive = _positionType == UnitAbilityIconPositionType.Bottom;
			if (bottomBg.gameObject.activeSelf != bottomActive)
			{
				bottomBg.gameObject.SetActive(bottomActive);
			}
			return _positionType != UnitAbilityIconPositionType.None;
		}

		/// <summary>
		/// 未反映の設定があれば表示するアビリティをセットし、フェードしない場合は表示したままにする
		/// </summary>
		private void LateUpdate()
		{
			// Parsing runs once, in the first LateUpdate after Refresh(unit, ...) clears
			// isRefreshed, so several Refresh calls in one frame lead to a single parse.
			if(!isRefreshed){
				isRefreshed = true;
				Refresh();
			}

			// A single LeftUp ability with DoNotFade is forced opaque every frame, overriding the
			// zero alpha set by Refresh.
			if(PositionType == UnitAbilityIconPositionType.LeftUp && _unitIconAbilityParamList.Count <= 1 && _fadeMode == UnitAbilityIconFadeMode.DoNotFade){
				SetAlpha(1.0f);
			}
		}

		/// <summary>
		/// 表示するアビリティを設定する
		/// </summary>
		private void Refresh()
		{
			if (_unitAbilityParser == null)
			{
				_unitAbilityParser = new UnitAbilityIconBattleMapParser();
			}

			// Appends onto the list that Refresh(unit, ...) cleared.
			_unitIconAbilityParamList.AddRange(_unitAbilityParser.ParseUnitEntity(_unit, _positionType));

			// アビリティが何もなかったら表示しない
			if (_unitIconAbilityParamList.Count > 0)
			{

				//ボトムはテキストを表示するために最後にみえないのを表示させる
				if (_positionType == UnitAbilityIconPositionType.Bottom)
				{
					// E.g. two Bottom abilities A and B become three entries, so the cycle shows
					// A, B, then a blank entry.
					_unitIconAbilityParamList.Add(new UnitAbilityIconParam("", ""));
				}


				// The first parsed ability is shown first.
				SetAbilityParamNow(_unitIconAbilityParamList[0]);

				//Listに複数アビリティがある場合は、次に表示されるアビリティをセットする
				if (_unitIconAbilityParamList.Count > 1)
				{
					SetAbilityParamNext(GetNextParam());					
				}

				// Enables the background that matches the position.
				IsVisibleAbilityIcon();
			}

			//画像をアビリティにあったものにする
			InitializeAbilityParam();

			//最初に画像を消しておく
			SetAlpha(0f);

			// Cycling restarts from the first entry.
			_index = 0;

			// With no abilities the position becomes None, so UpdateAbilityAnimation returns early
			// and both backgrounds stay hidden.
			_positionType = _unitIconAbilityParamList.Count <= 0 ? UnitAbilityIconPositionType.None : _positionType;

		}

		/// <summary> 表示するアビリティを設定済みかどうか </summary>
		private bool isRefreshed = false;

		/// <summary>
		/// ユニットのステータスを表示する。
		/// </summary>
		/// <param name="unit">Unit.</param>
		/// <param name="positionType">Position type.</param>
		public void Refresh(UnitEntity unit, UnitAbilityIconPositionType positionType = UnitAbilityIconPositionType.LeftUp)
		{

			// The text's Graphic components are collected once and reused on later calls.
			if (bottomTextGraphics.Count <= 0)
			{
				bottomTextGraphics = bottomAbilityText.GetComponents<Graphic>().ToList();
			}

			//アビリティ情報の初期化
			AbilityNow = null;
			AbilityNext = null;
			_unitIconAbilityParamList.Clear();

			//値をセットする
			_unit = unit;
			_positionType = positionType;

			//背景は最初に消しておく
			leftUpBg.gameObject.SetActive(false);
			// Both backgrounds stay hidden until the parse in LateUpdate decides which one to
			// show.
			bottomBg.gameObject.SetActive(false);

			// Clearing the flag makes the next LateUpdate run the parse.
			isRefreshed = false;

		}

		/// <summary>
		/// With n entries and index i, Now becomes entry (i+1)%n, the index becomes (i+1)%n and
		/// Next becomes entry (i+2)%n, e.g. n=3, i=2 gives Now=0, index 0, Next=1. On an empty
		/// list, Now and Next become null and the index stays.
		/// </summary>
		public void SetNextData()
		{
			//次に表示するものをNowにして
			SetAbilityParamNow(GetNextParam());

			//indexを一つ増やして何列目部分を表示するのか変える
			CountUpIndex();

			//NextにListの後に入っている値変更する
			SetAbilityParamNext(GetNextParam());

			// Applies the new current sprite and text.
			InitializeAbilityParam();
		}

		/// <summary>
		/// UnitEntityを保存する
		/// </summary>
		private UnitEntity _unit;

		/// <summary>
		/// 次表示されるアビリティパラメータを返す
		/// </summary>
		/// <returns>The next param.</returns>
		private UnitAbilityIconParam GetNextParam()
		{
			if (_unitIconAbilityParamList.Count <= 0)
			{
				return null;
			}
			// The index wraps around, e.g. index 2 with 3 entries gives entry 0.
			var next = (_index + 1);
			next = next % _unitIconAbilityParamList.Count;
			return _unitIconAbilityParamList[next];
		}

		/// <summary>
		/// 表示するアビリティをカウントアップする。
		/// </summary>
		private void CountUpIndex()
		{
			//リストの中に何も入っていなかったら、表示しない
			if (_unitIconAbilityParamList.Count <= 0)
			{
				return;
			}
			// Same wrap as GetNextParam, keeping _index within 0..Count-1.
			_index = _index + 1;
			_index = _index % _unitIconAbilityParamList.Count;
		}
		#endregion
		/// <summary>
		/// Sets the color.
		/// </summary>
		/// <param name="color">Color.</param>
		public void SetColor(Color color)
		{
			// Only the top-left graphics are recolored; their alpha is set here too, until the
			// next SetAlpha replaces it.
			leftUpBg.color = color;
			leftUpAbilityImage.color = color;
		}
	}

}
