/*
 * Scene model component with no state, whose Initialize, Finalize and Load hooks do nothing.
 */
namespace Gemini
{
  using UnityEngine;

  public class PreviewModel : MonoBehaviour, ISceneModel
  {
    public void Initialize(SceneModel model)
    {
    }

    public void Finalize(SceneModel model)
    {
    }

    public void Load(SceneModel model)
    {
    }
  }
}
