/*
 * Scene model component that holds one public UnitData value; its Initialize, Finalize and Load
 * hooks do nothing.
 */
namespace Gemini
{
  using UnityEngine;

  /// <summary>
  /// ガーディアン確認画面
  /// </summary>
  public class SampleGuardianDetailModel : MonoBehaviour, ISceneModel
  {
    public global::UnitData sampleData;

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
