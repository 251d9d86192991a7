/*
 * Keeps a vertical stack of up to MaxCount UI entries under this object, with the newest at the
 * top. Each push slides and fades the new entry in from one row above while older entries move
 * down one row; once the count passes MaxCount, the oldest fades out and is destroyed. The values
 * list holds the live entries, oldest first, and each animation is built as a UniRx observable and
 * handed to stream.Run.
 */
namespace Gemini {
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;


public class LogQueueLayout : MonoBehaviour {
	List<CanvasGroup> values = new List<CanvasGroup>();
	SequentialStream stream = new SequentialStream();	
	public int MaxCount = 5;
	public int Padding = 20;
	public float SlideTime = 0.1f;
	
	/// <summary>
	/// Row height comes from the new entry alone. With a 40-unit rect and Padding 20, it starts at
	/// (0,60) and every older entry moves 60 down. Older targets are read inside the coroutine
	/// lambdas, so each uses the entry's position when its animation starts.
	/// </summary>
	IObservable<Unit> PushNewValue (bool pop) {
		var cg = values.Last();
		var rt = cg.GetComponent<RectTransform>();
		var height = rt.rect.height + Padding;
		cg.alpha = 0f;
		rt.anchoredPosition = new Vector2(0f, height);
		
		var rtStream = Observable.FromCoroutine(() => rt.MoveTo(Vector2.zero, SlideTime, TimeNode.UI));
		var cgStream = Observable.FromCoroutine(() => cg.FadeTo(1f, SlideTime, TimeNode.UI));
		var streams = new List<IObservable<Unit>>{rtStream, cgStream};
		
		for (var i = 0; i < values.Count - 1; i++) {
			var olderCg = values[i];
			var olderRt = olderCg.GetComponent<RectTransform>();
			var moveStream = Observable.FromCoroutine(() => olderRt.MoveTo(olderRt.anchoredPosition - new Vector2(0f, height), SlideTime, TimeNode.UI));
			
			if (i == 0 && pop) {
				var olderCgStream = Observable.FromCoroutine(() => olderCg.FadeTo(0f, SlideTime, TimeNode.UI));
				streams.Add(Observable.WhenAll(moveStream, olderCgStream).Do(_ => {
					Destroy(olderRt.gameObject);
				}));
				
			} else {
				streams.Add(moveStream);
			}
		}
		
		return Observable.WhenAll(streams);
	}
	
	IObservable<Unit> PopValue (CanvasGroup cg) {
		var rt = cg.GetComponent<RectTransform>();
		
		var rtStream = Observable.FromCoroutine(() => rt.MoveTo(rt.anchoredPosition + new Vector2(40f, 0f), SlideTime, TimeNode.UI));
		var cgStream = Observable.FromCoroutine(() => cg.FadeTo(0f, SlideTime, TimeNode.UI));
		
		return Observable.WhenAll(rtStream, cgStream).Do(_ => {
			Destroy(rt.gameObject);
		});
	}
	
	public void Push (GameObject r) {
		if (r.transform.parent != transform) r.transform.SetParent(transform);
		values.Add(r.GetOrAddComponent<CanvasGroup>());
		// Counted after adding, so with MaxCount 5 the sixth push pops. PushNewValue has already
		// captured index 0, so removing it from the list afterwards does not stop its fade and
		// destruction.
		var pop = values.Count > MaxCount;
		stream.Run(PushNewValue(pop), this);
		if (pop) {
			values.RemoveAt(0);
		}
	}
	
	public GameObject MakePush (GameObject prefab) {
		var r = Instantiate(prefab, transform);
		Push(r);
		return r;
	}
	
	/// <summary>
	/// Slides the oldest entry 40 units right while fading it; the remaining entries keep their
	/// positions.
	/// </summary>
	public void Pop () {
		if (values.Count == 0) return;
		stream.Run(PopValue(values.First()), this);
		values.RemoveAt(0);
	}
}
}
