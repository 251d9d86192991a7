/*
 * Builds one reward icon for the battle-map clear screen and plays its reveal. Initialize spawns
 * the animation prefab with its animator and particles off, creates the item icon hidden, and
 * moves the information label under the icon. ShowItemIcon must then run as a coroutine. It starts
 * the effect, waits, shows the icon with a sound and scales it in. If the token is cancelled at
 * any stage, the coroutine jumps straight to the finished state. ShowInfomation can toggle the
 * label at any time after Initialize.
 */
using System;
using System.Collections;
using System.Threading;
using static Gemini.TimeNode;
using UniRx;
using UnityEngine;
using Gemini.UI.Anim;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace Gemini
{
    public class BattleMapClearItemIcon : MonoBehaviour
    {
        [SerializeField] GameObject InformationObject;
        private Animator anim;
        private ItemIcon itemIcon;

        public void Initialize(BattleMapModel map, PickedUpItemEntity item, GameObject animationPrefab, Action<IItemEntity> onClick)
        {
            // The animator and particle child start switched off so nothing plays until
            // ShowItemIcon enables them.
            anim = Instantiate(animationPrefab, this.transform).GetComponent<Animator>();
            anim.enabled = false;
            anim.GetComponentInChildren<ParticleSystem>(true).gameObject.SetActive(false);
            itemIcon = CommonComponentPrefabCache.Instance.MakeItemIcon(this.transform, item.ItemEntity, false, true, null, true);
            itemIcon.OnClick = onClick;
            itemIcon.ShowItemQuantity(true);
            itemIcon.SetLimitedDate(item.ItemEntity.StartAt, item.ItemEntity.EndAt);
            itemIcon.gameObject.SetActive(false);
            // Reparenting makes the label show and hide with the icon, which starts inactive.
            InformationObject.transform.SetParent(itemIcon.transform);
            // 値によって表示は変更されるので初期値では非表示にしておきたい
            ShowInfomation(false);
        }

        /// <summary>
        /// Each stage checks the token before it runs, so a cancel skips the remaining stages and
        /// falls through to the last block.
        /// </summary>
        public IEnumerator ShowItemIcon(float delay, CancellationToken token)
        {
            yield return  TimeNode.UI.Wait(delay, token);
            var iconTransform = itemIcon.transform as RectTransform;
            if(!token.IsCancellationRequested)
            {
                anim.enabled = true;
                anim.GetComponentInChildren<ParticleSystem>(true).gameObject.SetActive(true);
            }
            if (!token.IsCancellationRequested)
            {
                // The icon appears 0.55 seconds after the effect starts.
                yield return  TimeNode.UI.Wait(0.55f, token);
            }
            if (!token.IsCancellationRequested)
            {
                itemIcon.gameObject.SetActive(true);
                // 項目ポップアップ音
                SingletonMonoBehaviour<Gemini.Resource.Sound.AudioManager>.Instance.PlaySe("se_503");
            }
            if(!token.IsCancellationRequested)
            {
                // Waits until the scale-in ends, or until the token cancels.
                yield return iconTransform.Anim().ScaleIn(new Vector2(5, 5), 0.5f, CurveUtil.Easing.CubicEaseInOut).ToYieldInstruction(token);
            }

            // Reached after a cancel at any stage: hides the effect and shows the icon at scale 1
            // so it is never left mid-animation.
            if (token.IsCancellationRequested)
            {
                anim.gameObject.SetActive(false);
                itemIcon.gameObject.SetActive(true);
                iconTransform.localScale = Vector3.one;
            }
        }

        public void ShowInfomation(bool isShow, string text = "")
        {
            InformationObject.SetActive(isShow);
            if (isShow)
            {
                // Text is written only when showing; hiding keeps the previous text.
                InformationObject.GetComponentInChildren<UnityEngine.UI.Text>().text = text;
            }
        }
    }
}
