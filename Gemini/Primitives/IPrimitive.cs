/*
 * Exposes a shape as a sequence of Vector3 vertices and nested integer index sequences.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Gemini.Primitives
{
    public interface IPrimitive
    {
        IEnumerable<Vector3> Vertices { get; }
        IEnumerable<IEnumerable<int>> Indices { get; }
    }
}
