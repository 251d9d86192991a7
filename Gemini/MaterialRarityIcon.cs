/*
 * Holds editor-assigned references to an icon's background, material image, frame and number text.
 */
namespace Gemini {

using UnityEngine;
using UnityEngine.UI;

public class MaterialRarityIcon : MonoBehaviour {
	public Image backImage;
	public Image materialIcon;
	public Image frameImage;
	public Text numberText;
}
}
