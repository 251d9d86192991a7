/*
 * Lazily created singleton that captures the SynchronizationContext and thread id of whichever
 * thread first sets it up, then runs actions there: directly when the caller is already on that
 * thread, otherwise by posting to the captured context. Initialize should run on the main thread
 * first, since a first PostMainThread from another thread would capture that thread's context and
 * id instead.
 */
using System.Threading;

namespace Gemini {
	/// <summary>
	/// メインスレッドで実行したいことがある時に使用します。
	/// </summary>
	/// <remarks>以下の必要性から、Singletonクラスとしました
	/// (1)通信の受信スレッドなど、マルチスレッドでメインスレッド処理を実行したい時。
	/// (2)UnityEngineから生成されたクラスでもインスタンスにしたい時。
	/// もしくはその逆
	/// </remarks>
	public class MainThreadContext {
		#region field

		private SynchronizationContext _context;
		private int _mainThreadId;
		#endregion
		#region Singleton

		private static MainThreadContext _instance;

		private MainThreadContext() {}

		public static MainThreadContext Instance {
			get { return _instance ?? (_instance = new MainThreadContext()); }
		}
		#endregion

		/// <summary>
		/// 初期処理
		/// </summary>
		public void Initialize() {
			SetContext();
		}

		/// <summary>
		/// _contextの設定、スレッドの設定を取得する
		/// </summary>
		private void SetContext() {
			// Only the first capture counts; later calls leave the stored context and thread id
			// unchanged.
			if (_context == null) {
				_context = SynchronizationContext.Current;
				_mainThreadId = Thread.CurrentThread.ManagedThreadId;
			}
		}

		/// <summary>
		/// メインスレッドで処理する
		/// </summary>
		/// <param name="act">実行する処理</param>
		public void PostMainThread(System.Action act) {
			if(_context!=null){
				Post(act);
			} else {
				SetContext();
				Post(act);
			}
		}

		/// <summary>
		/// 処理を登録する
		/// </summary>
		/// <param name="act">実行する処理</param>
		private void Post(System.Action act) {
			// Without a captured context the action is dropped silently.
			if (_context == null)
				return;
			//起動スレッドの場合は、直接呼ぶ
			if (Thread.CurrentThread.ManagedThreadId == _mainThreadId) {
				act?.Invoke();
			} else {
				_context.Post(_ => act?.Invoke(), null);
			}
		}
	}
}
