// Part of the platform SDK stand-in: a call to the platform as a cold stream. Each subscription runs
// the call once and delivers its answer, or its error, then completes.
using System;

namespace TORVATRA.Unity
{
	internal class PlatformCall<T> : IObservable<T>
	{
		readonly Func<T> _call;

		public PlatformCall(Func<T> call)
		{
			_call = call;
		}

		public IDisposable Subscribe(IObserver<T> observer)
		{
			T result;
			try
			{
				result = _call();
			}
			catch (Exception e)
			{
				observer.OnError(e);
				return Nothing.Instance;
			}
			observer.OnNext(result);
			observer.OnCompleted();
			return Nothing.Instance;
		}

		class Nothing : IDisposable
		{
			public static readonly Nothing Instance = new Nothing();
			public void Dispose() { }
		}
	}
}
