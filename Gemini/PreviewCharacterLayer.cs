/*
 * Binder whose Bind override adds nothing to the scene model.
 */
namespace Gemini
{
  public class PreviewCharacterLayer : DefaultBinder
  {
    public override void Bind(SceneModel model)
    {
    }
  }
}
