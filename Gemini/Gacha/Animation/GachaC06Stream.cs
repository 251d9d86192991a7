using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;

namespace Gemini.Gacha.Animation
{
    /// <summary>
    /// Handles the C06 orb circle: track "c06_tama (n)" shows the n-th prize's orb, made from the
    /// rarity's c06_tama prefab at the n-th position of the circle. Tracks past the prize count
    /// are muted.
    /// </summary>
    public class GachaC06Stream : GachaC06C09Stream
    {
        private GameObject _c06TamaRoot;

        public GachaC06Stream() : base() { }

        public GachaC06Stream(PlayableDirector timeline, GachaAnimationSwitchState gachaAnimationState, GachaAnimationSetting gachaAnimationSetting)
            : base(timeline, gachaAnimationState, gachaAnimationSetting)
        {
        }

        public GachaC06Stream SetC06TamaRoot(GameObject c06TamaRoot)
        {
            _c06TamaRoot = c06TamaRoot;
            return this;
        }

        protected override Action<float> OnEditControlTrack(PlayableBinding track)
        {
            // Track names run "c06_tama (1)" to "c06_tama (11)"; a single draw uses track 1.
            var index = Enumerable.Range(1, 11).FirstOrDefault(i => GachaTimelineConfig.GetC06C09StreamName(GachaTimelineConfig.StreamNameC06Tama.Replace("_tama", string.Empty), "tama", i) == _streamName);
            if (index == 0)
            {
                return null;
            }
            var isMute = index > _gachaCount;
            var editTrack = _editControl.TargetTrack(track, _streamName).SetMute(isMute);
            if (isMute)
            {
                return null;
            }
            // SetC06TamaRoot must be called first; the position objects are under its circle.
            var pos = _c06TamaRoot.transform.Find(GachaTimelineConfig.GetC06TamaRootPath(index));
            var prefab = GetGachaAnimationPrefab(_gachaIconList[index - 1].Rarity)["c06_tama"].First();
            var tama = UnityEngine.Object.Instantiate(prefab, pos);
            tama.name = prefab.name;
            tama.SetActive(false);
            var clip = editTrack.SetReferenceValue(_controlTrack, GachaTimelineConfig.GetC06DisplayName(index), tama);
            if (clip == null)
            {
                return null;
            }
            var start = (float)clip.start;
            var end = (float)clip.end;
            return time => OnActivateClipTime(time, start, end, tama);
        }
    }
}
