/*
 * Builds a list of AlbumIcon entries by cloning a template icon and files them in the base list
 * under string keys. Scenario icons are keyed by the text of their UiSceneType and added after
 * Refresh is awaited. Event icons are keyed by the text of their Id and added after the
 * RefreshBanner coroutine completes, and event entries are also recorded once per Id in
 * _eventList. FindIcon, Select and Unselect rebuild keys in the same formats, so each finds an
 * icon only through the key format it was added with.
 */
using GeServerAgent.Model.Entity.ViewModel.Event;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
	/// <summary>
	/// シナリオリスト
	/// </summary>
	public class AlbumList : ListBase
	{
		/// <summary>
		/// Template that Instantiate clones for each added entry.
		/// </summary>
		[SerializeField]
		public AlbumIcon albumIcon = null;

		/// <summary>
		/// イベントリスト
		/// </summary>
		public List<EventTitleEntity> _eventList = new List<EventTitleEntity>();

		#region ListBase の抽象メソッドとか
		public override string DefaultEmptyText
		{
			get { return "シナリオがありません"; }
		}
		#endregion

		/// <summary>
		/// アイテム追加
		/// </summary>
		/// <param name="uiSceneScenario"></param>
		/// <param name="clickCallBack"></param>
		public async Task<AlbumIcon> AddIcon(
			UiSceneScenarioEntity uiSceneScenario,
			Action<UiSceneScenarioEntity> clickCallBack)
		{
			var icon = Instantiate(albumIcon);
			await icon.Refresh(uiSceneScenario, clickCallBack);
			// The key is the string form of the UiSceneType value, and the scenario overloads of
			// Select and Unselect must build the same string.
			_listBody.Add($"{uiSceneScenario.UiSceneType}", icon);

			return icon;
        }

        /// <summary>
        /// アイテム追加
        /// </summary>
        /// <param name="eventView"></param>
        /// <param name="callBack"></param>
        /// <param name="finishCallBack"></param>
        public IEnumerator AddIconCoroutine(
            EventTitleEntity eventView,
            Action<AlbumIcon> callBack,
            Action<bool> finishCallBack)
        {
            var icon = Instantiate(albumIcon);

            // Starts false and is set by the callback; because the coroutine is run through yield
            // return StartCoroutine, it holds the reported result by the time it is read below.
            bool isFinish = false;
            yield return StartCoroutine(
                icon.RefreshBanner(eventView, (result) =>
                {
                    isFinish = result;
                })
            );

            // Keyed by the string form of the Id, so Id 12 gives key "12", which matches FindIcon,
            // Select and Unselect.
            _listBody.Add($"{eventView.Id}", icon);

            if (eventView.IsEvent)
            {
                if (false == _eventList.Any(x => x.Id == eventView.Id))
                {
                    _eventList.Add(eventView);
                }
            }

            callBack(icon);
            finishCallBack(isFinish);
        }

        /// <summary>
        /// アイコン検索
        /// </summary>
        /// <param name="eventView"></param>
        public AlbumIcon FindIcon(EventTitleEntity eventView)
        {
            // Returns null when no entry has this key; otherwise the same lookup is repeated and
            // its result is cast to AlbumIcon.
            if (null != _listBody.Find($"{eventView.Id}"))
            {
                return (AlbumIcon)_listBody.Find($"{eventView.Id}");
            }
            return null;
        }
		#region 選択系の操作
        /// <summary>
        /// アイテム選択
        /// </summary>
        /// <param name="eventView"></param>
        public AlbumIcon Select(EventTitleEntity eventView)
		{
			return (AlbumIcon)base.Select($"{eventView.Id}");
		}

		/// <summary>
		/// アイテム選択解除
		/// </summary>
		/// <param name="eventView"></param>
		public void Unselect(EventTitleEntity eventView)
		{
			base.Unselect($"{eventView.Id}");
		}

		/// <summary>
		/// アイテム選択
		/// </summary>
		/// <param name="uiSceneScenario"></param>
		public AlbumIcon Select(UiSceneScenarioEntity uiSceneScenario)
		{
			return (AlbumIcon)base.Select($"{uiSceneScenario.UiSceneType}");
		}

		/// <summary>
		/// アイテム選択解除
		/// </summary>
		/// <param name="uiSceneScenario"></param>
		public void Unselect(UiSceneScenarioEntity uiSceneScenario)
		{
			base.Unselect($"{uiSceneScenario.UiSceneType}");
		}
		#endregion
	}
}
