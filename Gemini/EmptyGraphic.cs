using UnityEngine;
using UnityEngine.UI;

namespace Gemini {
/// <summary>
/// 空のGraphicクラス
/// Buttonコンポーネントのアタッチ用
/// </summary>
public class EmptyGraphic : Graphic
{
    //描画なし
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
}
