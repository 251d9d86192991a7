/*
 * Scene model component with no state; its Initialize, Finalize and Load hooks do nothing.
 * SampleGuardianDetailBinder looks it up.
 */
namespace Gemini
{
  using UnityEngine;

  /// <summary>
  /// ガーディアン詳細画面
  /// </summary>
  public class SampleUnitDetailModel : MonoBehaviour, ISceneModel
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
