/*
 * Holds the scene references of a material banner: item icon parent, name and selected-count text.
 */
using Gemini;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{

public class PartyEnhanceMaterialBanner : MonoBehaviour
{
    public Transform itemIconParent;
    public Text      nameText;
    public Text      selectedCountText;
}
}
