/*
 * Builds its GameObjects from a material, refreshes from the scroller's info, reports its width,
 * and sets alpha or fades it as a coroutine.
 */
using System.Collections;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// TextScroller が流す文字の表示物
    /// </summary>
    interface IScrolleObject
    {
        GameObject[] MakeObject(Material mat);

        void Refresh(TextScroller.ScrolleObjectInfo info);

        void SetAlpha(float alpha);

        IEnumerator FadeTo(float to, float fadeTime);

        float Width();
    }
}
