/*
 * Holds album data generated in code: chapter number lists, plus chapter/scenario pairs that
 * Initialize builds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gemini
{
	public class AlbumModel : MonoBehaviour, ISceneModel
	{
		public void Initialize(SceneModel model)
		{
			// Builds 10 main chapters with 15 scenarios each, 150 entries, replacing whatever the
			// list held before.
			this.mainScenarioList = new List<AlbumScenario>();
			for (int i = 1; i <= 10; i++)
				for (int j = 1; j <= 15; j++)
					this.mainScenarioList.Add(new AlbumScenario(i, j));

			// Event chapters run from 11 to 20 with 5 scenarios each, 50 entries, matching
			// eventChapterList.
			this.eventScenarioList = new List<AlbumScenario>();
			for (int i = 11; i <= 20; i++)
				for (int j = 1; j <= 5; j++)
					this.eventScenarioList.Add(new AlbumScenario(i, j));
		}

		public void Finalize(SceneModel model)
		{
		}

		public void Load(SceneModel model)
		{
		}

		public List<int> mainChapterList = Enumerable.Range(1, 10).ToList();
		public List<AlbumScenario> mainScenarioList = new List<AlbumScenario>();
		public List<int> eventChapterList = Enumerable.Range(11, 10).ToList();
		public List<AlbumScenario> eventScenarioList = new List<AlbumScenario>();
	}

	public class AlbumScenario
	{
		public int chapterNo;
		public int scenarioNo;

		public AlbumScenario(int chapterNo, int scenarioNo)
		{
			this.chapterNo = chapterNo;
			this.scenarioNo = scenarioNo;
		}

		public string GetScenarioTitle()
		{
			// Chapter 3, scenario 7 gives "3-7".
			return $"{this.chapterNo}-{this.scenarioNo}";
		}
	}
}
