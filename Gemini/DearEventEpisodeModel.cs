/*
 * Relays episode panel selections as indices: PushEpisodePanel emits the index through a Subject
 * that OnEpisodeIndex exposes to subscribers as an observable only.
 */
using System;
using UnityEngine;
using UniRx;

namespace Gemini
{
	/// <summary>
	/// エピソード閲覧のモデル
	/// </summary>
	public class DearEventEpisodeModel : MonoBehaviour, ISceneModel
	{
		public IObservable<int> OnEpisodeIndex
		{
			get { return this.episodeIndex; }
		}

		public void PushEpisodePanel(int index)
		{
			this.episodeIndex.OnNext(index);
		}

		public void Initialize(SceneModel model)
		{
		}
		
		public void Finalize(SceneModel model)
		{
		}

		public void Load(SceneModel model)
		{
		}

		/// <summary>
		/// A Subject keeps no last value, so only observers already subscribed at the time of a
		/// push receive that index.
		/// </summary>
		private Subject<int> episodeIndex = new Subject<int>();
	}
}
