/*
 * Keeps the scene's UI layers: each added ViewLayer is parented under one of a fixed set of
 * canvases chosen by Order, and is looked up by its GameObject name in layerDict. Visibility is
 * driven by integer flag masks. ChangeLayer shows the layers whose Flag has the given value and
 * hides the rest, and the flag-based show, hide and remove calls pick layers the same way.
 * Initialize must run once with the model: it applies initialFlag and ties the Android movie and
 * download events to canvas activity. A separate viewHistory list records which flag names were
 * shown, so the previous one can be read back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System.Linq;
using Gemini.Resource;

namespace Gemini
{
	public class SceneView : MonoBehaviour
	{
		/// <summary>
		/// Sized so every Order has a slot: DpiFixCanvas is 5, so 5 + 2 = 7 entries cover Back (-1)
		/// at index 0 through DpiFixCanvas at index 6.
		/// </summary>
		[SerializeField]
		Canvas[] canvases = new Canvas[(int)Order.DpiFixCanvas + 2];
		
		public Image CommonBackgroundImage { get { return commonBackgroundImage; } }
		[SerializeField]
		Canvas commonBackgroundCanvas = default;
		[SerializeField]
		Image commonBackgroundImage = default;

		Dictionary<string, ViewLayer> layerDict = new Dictionary<string, ViewLayer>();

		public enum Order
		{
			Back = -1,
			Main,
			Middle,
			Front,
			Dialog,
			ScenarioUI,
			DpiFixCanvas,
		}

		public Canvas GetLayerCanvas(Order order)
		{
			var enumOrder = (int)order;
			return this.canvases[enumOrder + 1];  // -1を含めた数をインデックスにしたいので1を足しています
		}

		[SerializeField, ListFlagEnumAttribute("ViewLayerFlagValues")]
		int initialFlag = default;

		public void Initialize(SceneModel model)
		{
			this.ChangeLayer(initialFlag);

			// Both subscriptions are disposed when either this component or the model goes away.
			// While a movie plays, the common background and every listed canvas are turned off,
			// and they are turned back on when it stops; Front and DpiFixCanvas are left as they
			// are.
			model.OnMoviePlayingForAndroid.Subscribe(isPlaying =>
			{
				PlayAnimation(isPlaying, Order.Back, Order.Main, Order.Middle, Order.Dialog, Order.ScenarioUI);
			}).AddTo(this).AddTo(model);

			model.OnResourceDownloadForAndroid.Subscribe(download =>
			{
				// Only the ScenarioUI canvas is hidden during a download and shown again when it
				// ends.
				var scenarioUILayerCanvas = GetLayerCanvas(Order.ScenarioUI);
				if (scenarioUILayerCanvas != null)
				{
					scenarioUILayerCanvas.gameObject.SetActive(!download);
				}
			}).AddTo(this).AddTo(model);
		}

		private void PlayAnimation(bool isPlaying, params Order[] orders)
		{
			if (commonBackgroundCanvas != null && commonBackgroundCanvas.gameObject != null)
			{
				commonBackgroundCanvas.gameObject.SetActive(!isPlaying);
			}

			foreach (var order in orders)
			{
				// GetLayerCanvas checks neither range nor null, so every Order passed here needs a
				// canvas assigned in the inspector.
				GetLayerCanvas(order).gameObject.SetActive(!isPlaying);
			}
		}

		public void DeactivateCanvas(string layerName)
		{
			if (!layerDict.ContainsKey(layerName))
			{
				return;
			}

			layerDict[layerName].Initialize();
		}

		/// <summary>
		/// Reparents the layer under the canvas for the given order and stretches it to fill:
		/// sizeDelta is zeroed and so are the bottom and right offsets, while the left and top
		/// offsets are kept. The layer is stored under its GameObject name, so a later layer with
		/// the same name replaces the lookup entry without destroying the earlier object.
		/// </summary>
		public void AddLayer(ViewLayer layer, Order order)
		{
			var rectTransform = GetLayerCanvas(order).GetComponent<RectTransform>();
			layer.Rect.SetParent(rectTransform);

			layerDict[layer.name] = layer;

			layer.Rect.sizeDelta = Vector2.zero;
			layer.Rect.localScale = Vector3.one;
			layer.Rect.SetZ(0);

			layer.Rect.offsetMin = new Vector2(layer.Rect.offsetMin.x, 0);
			layer.Rect.offsetMax = new Vector2(0, layer.Rect.offsetMax.y);
			layer.Initialize();
		}

		private void InitializeLayer()
		{
		}

		public void RemoveLayer(string layerName)
		{
			if (!layerDict.ContainsKey(layerName))
			{
				GeServerAgent.Utility.GeLogger.Warning("RemoveLayerName not found. layerName : " + layerName);
				return;
			}

			// The entry leaves the dictionary first. Then any binder is unbound and any preloader
			// disposed before the GameObject is destroyed, which Unity carries out at the end of
			// the frame.
			ViewLayer viewLayer = layerDict[layerName];
			layerDict.Remove(layerName);

			ISceneBinder binder = viewLayer.GetComponent<ISceneBinder>();
			if (binder != null)
			{
				binder.Unbind();
			}

			var disposable = viewLayer.GetComponent<IScenePreloader>();
			if (disposable != null)
			{
				disposable.Dispose();
			}

			GameObject.Destroy(viewLayer.gameObject);
			layerDict.Remove(name);
		}

		public bool HasLayer(string layerName)
		{
			return layerDict.ContainsKey(layerName);
		}

		public ViewLayer GetLayer(string layerName)
		{
			return (layerDict.ContainsKey(layerName)) ? layerDict[layerName] : null;
		}

		public void RemoveLayer(int flagId, bool isDestoryed)
		{
			// ToArray snapshots the matching names first, because RemoveLayer changes layerDict,
			// and changing it while enumerating would throw.
			var layerNames = layerDict.Where(x => x.Value.Flag.Has(flagId)).Select(x => x.Key).ToArray();
			foreach (var layerName in layerNames)
			{
				RemoveLayer(layerName);
			}
		}

		public void Clear()
		{
			// Keys are copied into a new list for the same reason: each RemoveLayer call edits the
			// dictionary.
			new List<string>(layerDict.Keys).ForEach(key =>
			{
				RemoveLayer(key);
			});
		}

		public void Clear(IEnumerable<string> cachedList)
		{
			// Keeps every layer whose name appears in cachedList and removes all others.
			foreach (var key in new List<string>(layerDict.Keys).Where(key => !cachedList.Contains(key)))
			{
				RemoveLayer(key);
			}
		}

		public void ShowLayer(string layerName)
		{
			if (layerDict.ContainsKey(layerName))
			{
				layerDict[layerName].Show();
			}
		}

		public void ShowLayer(int flagId)
		{
			var layers = layerDict.Where(x => x.Value.Flag.Has(flagId)).Select(x => x.Value);

			foreach (var layer in layers)
			{
				layer.Show();
			}
		}

		public void HideLayer(string layerName)
		{
			if (layerDict.ContainsKey(layerName))
			{
				layerDict[layerName].Hide();
			}
		}

		public void HideLayer(int flagId)
		{
			var layers = layerDict.Where(x => x.Value.Flag.Has(flagId)).Select(x => x.Value);

			foreach (var layer in layers)
			{
				layer.Hide();
			}
		}

		public void ChangeLayer(int newFlagId)
		{
			foreach (var viewLayer in layerDict.Values)
			{
				if (viewLayer.Flag.Has(newFlagId))
				{
					viewLayer.Show();
				}
				else
				{
					viewLayer.Hide();
				}
			}
		}

		public void ChangeLayerHierarchy(LoaderData loaderData)
		{
			// Each listed prefab name is moved to the end of its parent's children in turn, so
			// with components A then B, B ends up drawn above A.
			foreach (var viewComponent in loaderData.viewComponents)
			{
				ToTopLayer(viewComponent.prefab.name);
			}
		}
		public void ToTopLayer(string layerName)
		{
			if (layerDict.ContainsKey(layerName))
			{
				layerDict[layerName].transform.SetAsLastSibling();
			}
		}

		public void ToBottomLayer(string layerName)
		{
			if (layerDict.ContainsKey(layerName))
			{
				layerDict[layerName].transform.SetAsFirstSibling();
			}
		}

		/// <summary>
		/// Ordered record of shown flag names, newest last; BeforeLayerName reads it and
		/// RemoveLastLayer trims it.
		/// </summary>
		List<ViewLayerFlagName> viewHistory = new List<ViewLayerFlagName>();

		public ViewLayerFlagName BeforeLayerName()
		{
			// Reads the entry before the newest one, passing None as the fallback; with history
			// [A, B] it asks for index 0, which is A.
			return viewHistory.ElementAtOrDefault( viewHistory.Count - 2 , ViewLayerFlagName.None);
		}

		public void RemoveLastLayer()
		{
			viewHistory.PopLast();
		}

		public void RemoveAllHistory() {
			viewHistory.Clear();
		}

		public void RecordViewHistory(ViewLayerFlagName flagName)
		{
			foreach (var viewLayer in layerDict.Values)
			{
				// A name is appended only if it is a defined enum value, at least one registered
				// layer carries it, and it differs from the latest entry, so repeating the same
				// flag adds nothing. The break stops after a single append, and with no layers
				// registered nothing is recorded.
				if ( Enum.IsDefined(typeof(ViewLayerFlagName), flagName) && viewLayer.Flag.Has((int)flagName) && !flagName.Equals(viewHistory.LastOrDefault()))
				{					
					viewHistory.Add(flagName);
					break;
				}
			}
		}
	}
}
