/*
 * Both methods have empty bodies, so calling either one has no effect.
 */
namespace Gemini
{
    public class FindObjectsOfCamera
    {
        public void ActivateCameras(bool enable)
        {
        }

        public void Clear()
        {
        }
    }
}
