/*
 * An asset, creatable from the Gemini/CacheLoader menu, that holds a serialized list of LoaderData
 * entries.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Gemini
{
	[CreateAssetMenu (menuName = "Gemini/CacheLoader")]
	public class CacheLoader : ScriptableObject
	{
		[SerializeField]
		public List<LoaderData> loaderList;
	}
}
