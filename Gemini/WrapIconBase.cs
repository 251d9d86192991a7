/*
 * Base component for list icons that holds the bound data and a dirty flag raised by SetDirty.
 */
using UnityEngine;

namespace Gemini
{
    public class WrapIconBase : MonoBehaviour
    {
        protected IWrapListIconData _data;
        protected bool _isDirty;

        /// <summary>
        /// 设置脏标记
        /// </summary>
        public void SetDirty()
        {
            _isDirty = true;
        }
    }
}
