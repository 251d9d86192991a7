/*
 * Binder whose Bind override leaves the scene model untouched.
 */
namespace Gemini
{
  public class PreviewMainLayer : DefaultBinder
  {
    public override void Bind(SceneModel model)
    {
    }
  }
}
