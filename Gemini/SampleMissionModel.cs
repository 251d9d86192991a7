/*
 * Scene model that fills four mission lists with generated labels: 10 main, 20 daily, 30 event and
 * 40 campaign entries. Each entry is a fixed label followed by its index. Finalize and Load do
 * nothing.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

namespace Gemini
{
    public class SampleMissionModel : MonoBehaviour, ISceneModel
    {
        /// <summary> メインミッション </summary>
        public List<string> MainMissions { get; private set; }
        /// <summary> デイリーミッション </summary>
        public List<string> DailyMissions { get; private set; }
        /// <summary> イベントミッション </summary>
        public List<string> EventMissions { get; private set; }
        /// <summary> キャンペーンミッション </summary>
        public List<string> CampaigneMissions { get; private set; }

        public void Initialize(SceneModel model)
        {
            // Indices run from 0 to count minus one, so the main list ends with the label followed
            // by 9.
            MainMissions = Enumerable.Range(0, 10).Select(i=>"メインミッション" +i).ToList();
            DailyMissions = Enumerable.Range(0, 20).Select(i=>"デイリーミッション"+i).ToList();
            EventMissions = Enumerable.Range(0, 30).Select(i=>"イベントミッション"+i).ToList();
            CampaigneMissions = Enumerable.Range(0, 40).Select(i=>"キャンペーンミッション" +i).ToList();
        }
        public void Finalize(SceneModel model) { }
        public void Load(SceneModel model) { }
    }
}
