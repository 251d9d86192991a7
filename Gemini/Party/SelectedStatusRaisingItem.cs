/*
 * One selected material: its ID, its stat type and the icon displayed for it.
 */
using System;
using UnityEngine;
using GeServerAgent.Model.Entity.Define;

namespace Gemini.Party
{
    /// <summary>
    /// ステータス強化で選択しているアイテムの情報
    /// </summary>
    public struct SelectedStatusRaisingItem
    {
        public IWrapListIconData Data { get; set; }
        public long MaterialId { get; set; }

        public GameObject LeftDisplayGameObject { get; set; }
        public StatusRaisingType Type { get; set; }

        /// <summary>
        /// Returns Data only if its runtime type is exactly T, not a subtype, and default
        /// otherwise; Data must not be null.
        /// </summary>
        public T Cast<T>() where T : IWrapListIconData
        {
            if (Data.GetType() == typeof(T))
            {
                return (T)Data;
            }

            return default(T);
        }
    }
}
