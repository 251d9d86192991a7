/*
 * Disposable icon data with a selection; SelectedOrder is settable apart from Select and Unselect.
 */
using System;

namespace Gemini
{
    /// <summary>
    /// リストに並ぶアイコンのデータ。選択状態を持つ。
    /// </summary>
    public interface IIconData : IDisposable
    {
        bool IsSelected { get; }

        int SelectedOrder { get; set; }

        void Select();

        void Unselect();
    }
}
