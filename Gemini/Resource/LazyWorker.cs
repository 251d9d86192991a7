/*
 * Feeds queued requests, one at a time, to a single bound async callback that runs from a
 * coroutine on the owning MonoBehaviour. Bind must run before Request. Each added request moves at
 * once into a plain queue, and a processing loop starts only when none is running.
 */
using GeServerAgent.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using System.Threading.Tasks;

namespace Gemini.Resource
{
	/// <summary>
	/// 怠惰にする処理を実行するクラス
	/// </summary>
	/// <typeparam name="RequestType"></typeparam>
	public class LazyWorker<RequestType>
	{
		public LazyWorker(MonoBehaviour parent)
		{
			_parent = parent;
		}

		/// <summary>
		/// スレッドの初期化（呼ぶまでは起動しない）
		/// </summary>
		/// <param name="processCallback"></param>
		public void Bind(Func<RequestType, Task> processCallback)
		{
			_processCallback = processCallback;

			_requestQueue.ObserveAdd().Subscribe(x =>
			{
				var newRequest = x.Value;
				_workingQueue.Enqueue(newRequest);
				if (false == _queueJobProcessing.Value)
				{
					_parent.StartCoroutine(StartLazyProcess());
				}

				// 溜まったらすぐに削除する
				_requestQueue.Remove(x.Value);
			});
			_queueJobProcessing.Subscribe(value =>
			{
				if (false == value && 0 < _workingQueue.Count) {
					_parent.StartCoroutine(StartLazyProcess());
				}
			});
		}

		public void Request(RequestType request)
		{
			_requestQueue.Add(request);
		}

		private IEnumerator StartLazyProcess()
		{
			// LazyProcess runs synchronously up to its first await, so the busy flag is already
			// true when this returns. A request added in the same frame therefore does not start a
			// second loop.
			LazyProcess().ConfigureAwait(false);
			yield return null;
		}
		private async Task LazyProcess()
		{
			_queueJobProcessing.Value = true;

			// ファイル同時DLによるウォッチャーエラーを防ぐため、直列処理に戻しました。
			int maxProcessCount = 4;

			List<RequestType> requests = new List<RequestType>();
			while (0 < _workingQueue.Count)
			{
				try
				{
					do
					{
						// With six queued requests this takes four, awaits them in turn, pauses,
						// then takes the last two. A callback that throws ends its batch, and the
						// batch's remaining requests are dropped at Clear.
						requests.Add(_workingQueue.Dequeue());
					}
					while (maxProcessCount > requests.Count && 0 < _workingQueue.Count);

					foreach (var request in requests)
					{
						await _processCallback(request);
					}
				}
				catch (Exception e)
				{
					GeLogger.Error(e);
				}

				// 指定時間 DLしないように
				await TaskUtil.Delay(100);

				requests.Clear();
			}

			_queueJobProcessing.Value = false;
		}

		MonoBehaviour _parent;

		Func<RequestType, Task> _processCallback;
		ReactiveCollection<RequestType> _requestQueue = new();

		Queue<RequestType> _workingQueue = new();
		ReactiveProperty<bool> _queueJobProcessing = new();
	}
}
