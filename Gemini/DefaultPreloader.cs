/*
 * Abstract component base for scene preloaders; subclasses supply an awaitable Preload and their
 * own Dispose.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
	public abstract class DefaultPreloader : MonoBehaviour , IScenePreloader
	{
		abstract public Task Preload( SceneModel sceneModel );
		abstract public void Dispose();
	}
}
