/*
 * Fans one binding and one refresh out to three BoxGachaButton children. These are a single draw,
 * a ten draw priced at ten times the unit price, and a draw of the whole drawable count. After
 * each child's own Refresh, the interactable states are overwritten here and SetTextColor runs
 * again so the colors follow the final state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;
namespace Gemini.Gacha
{
    public class BoxGachaButtons : MonoBehaviour
    {
        [SerializeField] BoxGachaButton[] buttons;

        public Sprite Sprite { get; set; }

        /// <summary>
        /// 呼び出し先の処理と紐付けます。
        /// </summary>
        /// <param name="callBuck">現在のガチャ実行回数</param>
        /// <param name="isFriendGachaTenDrawCallBack">フレンドポイントガチャ実行フラグ</param>
        public void Bind(Func<int, Task> callBuck, Func<bool, Task> isFriendGachaTenDrawCallBack = null)
        {
            foreach(var button in buttons)
            {
                button.Bind(callBuck, isFriendGachaTenDrawCallBack);
            }
        }

        public void Refresh(int anyDrawableCount, int requiredPrice, int maxDrawable, Sprite sprite = null, bool isFriendGachaTenDraw = false)
        {
            if (sprite != null)
            {
                // A null sprite keeps whatever icons the buttons already show.
                buttons[0].SetIconImage(sprite);
                buttons[1].SetIconImage(sprite);
                buttons[2].SetIconImage(sprite);
            }

            buttons[0].Refresh(1, requiredPrice);
            // Only the ten-draw button carries the friend-gacha flag into its click callback.
            buttons[1].Refresh(10, requiredPrice * 10, isFriendGachaTenDraw);
            buttons[2].Refresh(anyDrawableCount, anyDrawableCount * requiredPrice);

            //低レアガチャ確定枚数の条件がついているため、ここでアップデート時に都度考慮してください
            //低レア0の場合は最大枚数の条件を解除というように考慮してください
            buttons[0].DrawButton.interactable = anyDrawableCount > 0;
            buttons[0].SetTextColor(buttons[0].DrawButton.interactable);
            // Needs both limits at 10 or more. With anyDrawableCount 7 and maxDrawable 50, the
            // single and all-count buttons stay enabled but this one is off.
            buttons[1].DrawButton.interactable = maxDrawable >= 10 && anyDrawableCount >= 10;
            buttons[1].SetTextColor(buttons[1].DrawButton.interactable);
            buttons[2].DrawButton.interactable = anyDrawableCount > 0;
            buttons[2].SetTextColor(buttons[2].DrawButton.interactable);
        }

    }
}
