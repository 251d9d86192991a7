/*
 * Loads and shows a monster's picture. The picture is either a Spine skeleton copied onto a UI
 * SkeletonGraphic or, when no skeleton object is returned, a sprite texture on a RawImage.
 * InitMonsterGraph picks the source from the monster type and resource id and sizes it by a base
 * scale times the requested size. SetAnim reads skeleton data from graphicObject, so it depends on
 * InitMonsterGraph having stored the loaded object first.
 */
using System.Threading.Tasks;
using UnityEngine;
using Spine;
using UnityEngine.UI;
using Spine.Unity;
using Gemini.Resource;
using System;

namespace Gemini
{
    /// <summary>
    /// シューティングモンスターのグラフィック用クラスです
    /// </summary>
    public class ShootingMonsterGraphic : MonoBehaviour
    {
        /// <summary>
        /// モンスター画像
        /// </summary>
        [SerializeField] private RawImage MonsterImage;
        /// <summary>
        /// モンスターのSD画像
        /// </summary>
        [SerializeField] private Image fixMonsterImage;
        /// <summary>
        /// モンスターのSD画像オブジェクト
        /// </summary>
        [SerializeField] private GameObject graphicObject;
        /// <summary>
        /// モンスターのSD画像(スパイン)
        /// </summary>
        [SerializeField] private SkeletonGraphic skeletonGraphic;
        /// <summary>
        /// モンスターグラフィック基本倍率
        /// </summary>
        private const float GraphicBaseScale = 0.12f;
        /// <summary>
        /// SDキャラグラフィック基本倍率
        /// </summary>
        private const float SDGraphicBaseScale = 0.15f;


        /// <summary>
        /// モンスターの画像読込
        /// </summary>
        /// <param name="monsterResourceId">資源ID</param>
        /// <param name="type">モンスタータイプ</param>
        /// <param name="inputSize">サイズ倍率</param>
        /// <returns></returns>
        public async Task InitMonsterGraph(string monsterResourceId, STGMonsterType type, bool isImageFix, float inputSize = 1)
        {
            // With isImageFix set, the Spine display and graphic object are hidden and nothing is
            // loaded, leaving the images the prefab already shows.
            if(isImageFix)
            {
                skeletonGraphic.gameObject.SetActive(false);
                graphicObject.gameObject.SetActive(false);
                return;
            }

            long monsterId = 0;
            // A resource id that is not numeric leaves monsterId at 0; the non-unit loaders still
            // use the string form.
            Int64.TryParse(monsterResourceId, out monsterId);
            // Unit monsters load by numeric id without rescaling. Other types load by string and
            // scale the skeleton by 0.15 times the size, e.g. size 2 gives 0.3.
            if (type == STGMonsterType.Unit)
            {
                graphicObject = await SpineAnimationManager.Instance.LoadUnitAnimationAsync(monsterId);
            }
            else
            {
                graphicObject = await SpineAnimationManager.Instance.LoadMonsterAnimationAsync(monsterResourceId);
                var offset = SDGraphicBaseScale * inputSize;
                skeletonGraphic.gameObject.transform.localScale = new Vector3(offset, offset, offset);
            }

            if (graphicObject != null)
            {
                // The loaded object only supplies its skeleton data; the UI SkeletonGraphic
                // renders it, and both image components are hidden.
                var animObject = graphicObject.GetComponent<SkeletonAnimation>();
                skeletonGraphic.skeletonDataAsset = animObject.SkeletonDataAsset;
                skeletonGraphic.Initialize(true);
                this.MonsterImage.gameObject.SetActive(false);
                this.fixMonsterImage.gameObject.SetActive(false);
                SetAnim("attack_dash");
                // Update(0) and UpdateMesh draw the first pose at once instead of waiting for the
                // next frame.
                skeletonGraphic.Update(0);
                skeletonGraphic.UpdateMesh();
            }
            else
            {
                // Fallback sprite: the RawImage is sized to the texture times 0.12 times the size,
                // e.g. a 500x400 texture at size 1 becomes 60x48.
                var sprite = await BattleMapResourceManager.Instance.LoadMonsterSprite(monsterResourceId, monsterId);
                MonsterImage.texture = sprite.texture;
                this.MonsterImage.rectTransform.SetHeight(sprite.texture.height * GraphicBaseScale * inputSize);
                this.MonsterImage.rectTransform.SetWidth(sprite.texture.width * GraphicBaseScale * inputSize);
                skeletonGraphic.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// キャラのアニメーションを変更する
        /// </summary>
        /// <param name="animationName">アニメーション名</param>
        public void SetAnim(string animationName, bool isLoop = true)
        {
            

            // On every call the skeleton data is read again from graphicObject and the graphic is
            // re-initialized before track 0 is set, which restarts any running animation.
            SkeletonGraphic displayBrushGraphic = null;
            SkeletonAnimation displayAnim = null;
            //フラグ設定
            if (skeletonGraphic.gameObject.activeSelf)
            {
                displayAnim = graphicObject.GetComponent<SkeletonAnimation>();
                displayBrushGraphic = skeletonGraphic;
            }

            displayBrushGraphic.skeletonDataAsset = displayAnim.SkeletonDataAsset;
            displayBrushGraphic.Initialize(true);
            displayBrushGraphic.AnimationState.SetAnimation(0, animationName, isLoop);
            displayBrushGraphic.Update(0);
            displayBrushGraphic.UpdateMesh();
            displayBrushGraphic.gameObject.SetActive(true);
        }
    }
}
