/*
 * Base for scene binders. Subclasses add their subscriptions to Disposables in Bind. Unbind
 * disposes them and creates a fresh container so Bind can run again, and destruction disposes
 * whatever remains.
 */
using UnityEngine;
using UniRx;

namespace Gemini
{
	public abstract class DefaultBinder : MonoBehaviour , ISceneBinder
	{
		protected CompositeDisposable Disposables { get; private set; }

		public DefaultBinder()
		{
			this.Disposables = new global::UniRx.CompositeDisposable();
		}

		abstract public void Bind( SceneModel model );

		public virtual void Unbind()
		{
			this.Disposables.Dispose();
			// 再利用できるようにする
			this.Disposables = new global::UniRx.CompositeDisposable();
		}

		void OnDestroy()
		{
			this.Disposables.Dispose();
		}
	}
}
