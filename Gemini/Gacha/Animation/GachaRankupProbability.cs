/*
 * Decides the presentation tier of a gacha result. Draw finds the highest rarity; when it is
 * rainbow, it may demote one rainbow unit icon to gold with IsFakeSsr set. This change is made in
 * place on the icon objects shared with the caller. GachaAnimationState is recomputed on every
 * read from the state Draw leaves, so it must be read after Draw.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gemini.Gacha.Animation
{
    public class GachaRankupProbability
    {
        /// <summary> 虹確率発動したガチャ情報 </summary>
        private GachaIconListInfo.GachaIcon _rankupGachaObj;
        /// <summary> 虹確率発動 </summary>
        public GachaIconListInfo.GachaIcon RankupGachaObj => _rankupGachaObj;
        /// <summary> 最高レアのゲーマー数 </summary>
        private int _urUnitCnt;
        /// <summary> ガチャ結果 </summary>
        private List<GachaIconListInfo.GachaIcon> _gachaIconList = new List<GachaIconListInfo.GachaIcon>();
        /// <summary> 1番高いレアレアリティ </summary>
        private Rarity _highRarity = Rarity.NothingNone;
        /// <summary> ガチャアニメーション発動タイプ </summary>
        public GachaAnimationSwitchState GachaAnimationState => this.GetGachaAnimationState();
        /// <summary> URの0.3%を担保するガチャかどうか </summary>
        private bool isGuaranteedUr;

        /// <summary>
        /// isGuaranteedUr is true only when guaranteedRarity is exactly UncapstarRainbow; null
        /// gives false.
        /// </summary>
        public GachaRankupProbability(List<GachaIconListInfo.GachaIcon> gachaIconList, Rarity? guaranteedRarity)
        {
            _gachaIconList = gachaIconList;
            this.isGuaranteedUr = guaranteedRarity == Rarity.UncapstarRainbow;
        }

        /// <summary>
        /// Returns null when the top rarity is not rainbow, and otherwise returns the demoted icon,
        /// or null if none was demoted. The rolls are skipped when the result is guaranteed and
        /// holds exactly one rainbow unit.
        /// </summary>
        public GachaIconListInfo.GachaIcon Draw()
        {
            // Rarity is a non-nullable enum, so an empty icon list makes Max throw.
            _highRarity = _gachaIconList.Max(info => info.Rarity);

            // レインボー以外は残りを抽選する必要がない
            if (_highRarity != Rarity.UncapstarRainbow)
            {
                return null;
            }

            var urUnitList = _gachaIconList.Where(info => info.IsUnit).Where(info => info.Rarity == Rarity.UncapstarRainbow).ToList();
            _urUnitCnt = urUnitList.Count();

            // 30%の抽選を行いレインボー1枚のガチャだった場合はfake10ガチャもしくは通常ガチャの結果とする
            if (_urUnitCnt != 1 || !this.isGuaranteedUr)
            {
                foreach(var info in urUnitList)
                {
                    // Random.Range includes both ends, so each rainbow unit is demoted with a
                    // chance of about 30%. Units are tried in list order and the loop stops at the
                    // first success, so at most one unit is demoted.
                    if (Random.Range(0.0f, 1.0f) <= 0.3f)
                    {
                        info.Rarity = GeServerAgent.Model.Entity.Define.Rarity.UncapstarGold;
                        info.IsFakeSsr = true;
                        _rankupGachaObj = info;
                        break;
                    }
                }
            }

            return this.RankupGachaObj;
        }

        /// <summary>
        /// Before Draw runs, _highRarity is NothingNone and the state is AllC. For a rainbow result
        /// with a demoted unit, two rainbow units give RainbowRainbow and one gives SecretRainbow.
        /// A rainbow result with no demotion stays Rainbow.
        /// </summary>
        private GachaAnimationSwitchState GetGachaAnimationState()
        {
            switch (_highRarity)
            {
                case Rarity.VarietyBronze:
                    return GachaAnimationSwitchState.Bronze;
                case Rarity.UncapstarSilver:
                    return GachaAnimationSwitchState.Silver;
                case Rarity.UncapstarGold:
                    return GachaAnimationSwitchState.Gold;
                case Rarity.UncapstarRainbow:
                    if (this.RankupGachaObj != null)
                    {
                        return _urUnitCnt > 1 ? GachaAnimationSwitchState.RainbowRainbow : GachaAnimationSwitchState.SecretRainbow;
                    }
                    return GachaAnimationSwitchState.Rainbow;
                default:
                    return GachaAnimationSwitchState.AllC;
            }
        }
    }
}
