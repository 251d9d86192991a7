/*
 * Reports whether a prologue index is in a fixed set of four indices; any other index, including
 * negatives, returns false.
 */
using System;

namespace Gemini.Config
{
    public static class AlbumDetailPanelPrologueFilterConfig
    {
        static int[] _filterPrologue = new int[] { 5, 6, 8, 9 };

        public static bool IsTargetPrologueIndex(int index)
        {
            return Array.IndexOf(_filterPrologue, index) >= 0;

        }

    }
}
