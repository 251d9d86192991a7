// Stand-in for the WebGL input plug-in's WebGLInput: the component that, in a browser build,
// lets an InputField be typed into through the page. There is no browser here, so it does
// nothing; it only exists so that the game can find it on a field and remove it.
using UnityEngine;

namespace WebGLSupport
{
    public class WebGLInput : MonoBehaviour
    {
    }
}
