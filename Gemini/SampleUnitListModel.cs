/*
 * Scene model component with no fields, whose Initialize, Finalize and Load hooks are all empty.
 */
namespace Gemini
{
  using UnityEngine;
  using UniRx;

  /// <summary>
  /// キャラクター一覧のアイコンプレハブ
  /// </summary>
  public class SampleUnitListModel : MonoBehaviour, ISceneModel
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
