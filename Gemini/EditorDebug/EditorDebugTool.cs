/*
 * Declares an EditorDebugTool class that holds no members or state.
 */
using Gemini.Database;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.EditorDebug
{
    public class EditorDebugTool
    {
    }
}
