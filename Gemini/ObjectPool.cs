/*
 * Recycles instances of one prefab. Instantiate reuses the most recently released live object, or
 * else clones the original. Release deactivates an object and keeps it only while the stack is
 * below PoolSize. Activation goes through the replaceable SetActive delegate, which defaults to
 * GameObject.SetActive.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Gemini
{
	public class ObjectPool
	{
		private GameObject original;
		public Action<GameObject, bool> SetActive;

		private int poolSize = 1024;
		private Stack<GameObject> pool = new Stack<GameObject> ();

		public ObjectPool (GameObject original, int poolSize = 1024)
		{
			this.original = original;
			this.poolSize = poolSize;
			SetActive = (obj, value) => obj.SetActive (value);
		}

		public GameObject Original
		{
			get
			{
				return original;
			}
		}

		public int PoolSize
		{
			get
			{
				return poolSize;
			}
			set
			{
				poolSize = value;
				// Shrinking the limit destroys surplus pooled objects from the top; for example, 5
				// pooled objects with PoolSize set to 2 destroys three.
				while (pool.Count > poolSize)
				{
					var obj = pool.Pop ();
					if (obj != null)
						UnityEngine.Object.Destroy (obj);
				}
			}
		}

		public void Clear ()
		{
			foreach (var item in pool)
			{
				if (item != null)
					UnityEngine.Object.Destroy (item);
			}
			pool.Clear ();
		}

		private GameObject Pop ()
		{
			// Skips entries destroyed since release, which compare equal to null, until it reaches
			// a live object or an empty stack.
			while (pool.Count > 0)
			{
				var obj = pool.Pop ();
				if (obj != null)
					return obj;
			}
			return null;
		}

		public GameObject Instantiate ()
		{
			var obj = Pop ();
			if (obj == null)
				obj = UnityEngine.Object.Instantiate (original);

			SetActive (obj, true);
			return obj;
		}

		public GameObject Instantiate (Transform parent)
		{
			var obj = Pop ();
			if(obj != null)
			{
				obj.transform.SetParent (parent);
			}
			else
			{
				obj = UnityEngine.Object.Instantiate (original , parent);
			}

			SetActive (obj, true);
			return obj;
		}

		public void Release (GameObject obj)
		{
			SetActive (obj, false);
			if (pool.Count < poolSize)
				pool.Push (obj);
		}
	}
}
