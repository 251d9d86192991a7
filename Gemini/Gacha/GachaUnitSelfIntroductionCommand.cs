/*
 * Turns a list of unit ids into a scenario command sequence that introduces each unit in turn.
 * MakeCommand opens with a summary, hidden UI and a start scene, then for each unit fades in,
 * shows the UI, stands the unit at centre, shows its name and first self-introduction line, waits,
 * hides the UI and fades out. Commands accumulate in one field, so a second call appends another
 * full sequence.
 */
using System.Collections.Generic;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider.Model;
using Gemini.Scenario;

namespace Gemini.Gacha
{
	public class GachaUnitSelfIntroductionCommand
	{
		List<long> _unitIds;

		List<ScenarioCommand> _commandList			= new List<ScenarioCommand>();

		public GachaUnitSelfIntroductionCommand(List<long> unitIds)
		{
			_unitIds								= unitIds;
		}

		public List<ScenarioCommand> MakeCommand()
		{
			_commandList.Add(MakeSummary());
			_commandList.Add(MakeHideUI());
			_commandList.Add(MakeStart());

			foreach (var unitId in _unitIds)
			{
				_commandList.Add(MakeFadein());
				_commandList.Add(MakeVisibleUI());

				var unitName				= Unit.CreateEmptyUnitEntity(unitId).UnitName;
				var selfIntroduction		= UnitService.Instance.GetUnitProfile(unitId).SelfIntroductionFirst;

				// The standing image key is the id plus "_00", so unit 1001 becomes "1001_00".
				_commandList.Add(MakeStand($"{unitId}_00"));
				_commandList.Add(MakeTalk(unitName, selfIntroduction, ""));
				_commandList.Add(MakeWait());

				// Each unit ends with the UI hidden and faded out, which is the state the next
				// unit's fade-in starts from.
				_commandList.Add(MakeHideUI());
				_commandList.Add(MakeFadeout());
			}

			return _commandList;
		}

		ScSummary MakeSummary()
		{
			return new ScSummary("新規加入ユニットの紹介をすべてスキップします。\nよろしいですか？", "end", "", "加入ユニットの紹介");
		}
		ScStart MakeStart()
		{
			return new ScStart("white", "bg_00200002.png");
		}
		ScStand MakeStand(string unitId)
		{
			return new ScStand(STAND_GO.NO_1, unitId, "center");
		}
		ScTalk MakeTalk(string name, string talk, string voice)
		{
			return new ScTalk("", -1, name, talk, voice);
		}
		ScWait MakeWait()
		{
			return new ScWait(100f);
		}
		ScSysScenarioShowUI MakeHideUI()
		{
			return new ScSysScenarioShowUI("hide");
		}
		ScFade MakeFadeout()
		{
			var wait			= 100f;
			return new ScFade("fadeOut", "white", wait);
		}
		ScFade MakeFadein()
		{
			var wait			= 100f;
			return new ScFade("fadeIn", "white", wait);
		}
		ScSysScenarioShowUI MakeVisibleUI()
		{
			return new ScSysScenarioShowUI("visible");
		}
	}
}
