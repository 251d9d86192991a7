/*
 * Page model for the shooting scene whose setup and teardown hooks do nothing.
 */
using UnityEngine;

namespace Gemini
{
	public class ShootingModel : PageModelBase
	{
		public override void Finalize(SceneModel model) {}
		public override void Initialize(SceneModel model) {}
	}
}
