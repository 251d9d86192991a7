/*
 * Builds a tree of game clocks. Each frame, TimeRootTicker's Update ticks the root with Unity's
 * unscaled delta. Each node multiplies the delta it receives by its Scale, which is zero when
 * paused, and passes the result to its children, so a node's effective rate is the product of the
 * scales along its path, as TotalScale reports. After its children tick, a node notifies OnTick
 * subscribers. Coroutine and observable waits count a node's scaled Delta, so they slow, stop or
 * speed up with that branch.
 */
using UnityEngine;
using UniRx;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Threading;

namespace Gemini
{
    public class TimeNode
    {
		public static TimeNode Root => SingletonMonoBehaviour<TimeRootTicker>.Instance.RootNode;

		public static TimeNode UI => SingletonMonoBehaviour<TimeRootTicker>.Instance.UI;

		public static TimeNode Battle => SingletonMonoBehaviour<TimeRootTicker>.Instance.Battle;

		public static TimeNode Map => SingletonMonoBehaviour<TimeRootTicker>.Instance.Map;
		public static TimeNode Scenario => SingletonMonoBehaviour<TimeRootTicker>.Instance.Scenario;
		public static TimeNode BattleUI => SingletonMonoBehaviour<TimeRootTicker>.Instance.BattleUI;

		public string Name { get; private set; }
		public float Time { get; private set; }
		public float Delta { get; private set; }
		public float UnscaledTime { get; private set; }
		public float UnscaledDelta { get; private set; }
		public float Count { get; private set; }
		/// <summary>
		/// Paused reads as scale 0 without overwriting the stored scale, so unpausing restores it.
		/// </summary>
		public float Scale { get { return Paused ? 0f : scale; } set { scale = value; } }
		public bool Paused { get; set; }
		public float TotalScale => Parent == null ? Scale : Parent.TotalScale * Scale;
		public TimeNode Parent { get; private set; }
		public IEnumerable<TimeNode> Children => children;

		private float scale = 1f;
		private List<TimeNode> children = new List<TimeNode>();

		public IObservable<TimeNode> OnTick
		{
			get
			{
				if (onTick == null)
					onTick = new Subject<TimeNode>();
				return onTick;
			}
		}

		private Subject<TimeNode> onTick;

		public TimeNode(string name)
		{
			Name = name;
			Clear();
		}

		public void Clear()
		{
			Time = 0f;
			Delta = 0f;
			UnscaledTime = 0f;
			UnscaledDelta = 0f;
			Scale = 1f;
			Count = 0;
			// Children are only detached, their Parent set to null; their own clocks and children
			// are left as they were.
			foreach (var child in children)
				child.Parent = null;
			children.Clear();
			// Dropping the subject means earlier subscribers get no further ticks, and the next
			// OnTick access creates a new subject.
			if(onTick != null)
			{
				onTick.Dispose();
				onTick = null;
			}
			Paused = false;
		}

		public void Tick(float delta)
		{
			// Zeroing delta here also freezes UnscaledTime and UnscaledDelta, which a zero Scale
			// alone would not.
			if (Paused)
				delta = 0f;

			Count++;

			UnscaledDelta = delta;
			UnscaledTime += UnscaledDelta;

			// With a root delta of 0.016, a child with Scale 0.5 gets 0.008, and its own child
			// with Scale 2 gets 0.016 again.
			Delta = Scale * delta;
			Time += Delta;

			foreach (var child in children)
				child.Tick(Delta);

			if(onTick != null)
				onTick.OnNext(this);
		}

		public TimeNode MakeNode(string name)
		{
			var child = new TimeNode(name);
			child.Parent = this;
			children.Add(child);
			return child;
		}

		public void AddNode(TimeNode node)
		{
			// A node keeps a single parent, so it is detached from the old one before joining this
			// one.
			if(node.Parent != null)
			{
				node.Parent.RemoveNode(node);
			}

			node.Parent = this;
			children.Add(node);
		}

		public TimeNode FindNode(string name)
		{
			foreach (var child in children)
			{
				if (child.Name == name)
					return child;
				// The search is depth-first, so a match among a child's descendants wins over a
				// later sibling with the same name.
				var subChild = child.FindNode(name);
				if (subChild != null)
					return subChild;
			}
			return null;
		}

		public void RemoveNode(string name)
		{
			var child = FindNode(name);
			if (child != null)
				child.Parent.RemoveNode(child);
		}

		public void RemoveNode(TimeNode node)
		{
			children.Remove(node);
			node.Parent = null;
		}

		public IEnumerator Wait(float seconds)
		{
			float t = 0f;
			// t grows only after each frame yield. Wait(0.5) with Delta 0.25 ends after two
			// frames, and while the node is paused Delta is 0 and the wait does not advance.
			while (t < seconds)
			{
				yield return null;
				t += Delta;
			}
		}

		public IEnumerator Wait(float seconds, CancellationToken token)
		{
			float t = 0f;
			// Cancellation is checked only once per frame, before each yield.
			while (t < seconds && !token.IsCancellationRequested)
			{
				yield return null;
				t += Delta;
			}
		}
    }

	public static class TimeNodeObservableExtensions
	{
		public static IObservable<T> Delay<T>(this IObservable<T> source, float seconds, TimeNode timer)
		{
			// SelectMany starts an independent wait for each source item, so the delays of
			// consecutive items can overlap.
			return source.SelectMany(x => FromWait<T>(x, seconds, timer));
		}

		private static IObservable<T> FromWait<T>(T x, float seconds, TimeNode timer)
		{
			// The true argument makes FromCoroutineValue treat yield null as a frame wait rather
			// than as an emitted value.
			return Observable.FromCoroutineValue<T>(() => Wait(x, seconds, timer), true);
		}

		private static IEnumerator Wait<T>(T value, float seconds, TimeNode timer)
		{
			// The node's Delta is subtracted before each frame yield. With 0.5 seconds and Delta
			// 0.25 the loop yields twice, and then the value is emitted.
			while (seconds > 0f)
			{
				seconds -= timer.Delta;
				yield return null;
			}

			yield return value;
		}
	}

	[Prefab("TimeRootTicker", persistent: true)]
    public class TimeRootTicker : SingletonMonoBehaviour<TimeRootTicker>
    {
		public TimeNode RootNode { get; }
		public TimeNode UI { get; }
		public TimeNode Battle { get; }
		public TimeNode Map { get; }
		public TimeNode Scenario { get; }
		public TimeNode BattleUI { get; }

		public TimeRootTicker()
		{
			// The constructor builds a fixed tree: a root with five children, which TimeNode's
			// static accessors expose through the singleton.
			RootNode = new TimeNode("root");
			UI = RootNode.MakeNode("ui");
			Battle = RootNode.MakeNode("battle");
			Map = RootNode.MakeNode("map");
			Scenario = RootNode.MakeNode("Scenario");
			BattleUI = RootNode.MakeNode("BattleUI");
		}

		void Update()
		{
			this.RootNode.Tick(UnityEngine.Time.unscaledDeltaTime);
			// Also ticks the server model's separate clock with the same unscaled delta each
			// frame.
			GeServerAgent.ServerProvider.Model.Time.Tick(UnityEngine.Time.unscaledDeltaTime);
		}
	}
}
