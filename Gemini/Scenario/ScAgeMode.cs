/*
 * Runs a different scenario command in place of this one. Instance takes every value of the source
 * line after the first, rebuilds them into a fresh TsvData row, and picks the inner command by
 * that row's first column through the command loader. Preload and each lifecycle hook are
 * forwarded to the inner command, and its state is copied back after every hook, so the runner
 * sees the inner command's progress as this command's own. Instance must run before any hook,
 * because the hooks use parseCommand without a null check.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gemini.ScenarioEditor;
using UnityEngine;
using ILine = Gemini.Scenario.TsvData.ILine;

namespace Gemini.Scenario
{
	[ScenarioCommand(Category = "Other", DisplayName = "Age Confirm Setting", SimpleDescription = "AllかR18でコマンドを実行するかどうかの切り替え")]
	public class ScAgeMode : ScenarioCommand, IPreloadable
	{
		[SerializeField]
		[Tooltip("年齢コマンド")]
		[ListAsEnum(typeof(ScenarioAgeType))]
		private string ageMode;

		private ILine line;

		private ScenarioCommand parseCommand;

		public ScAgeMode()
		{
		}

		public ScAgeMode(string inAgeMode, ILine inLine)
		{
			ageMode = inAgeMode;
			line = inLine;
		}

		public override CommandType Instance<CommandType>(CommandLoader command, bool isR18 = false)
		{
			commandLoader = command;
			TsvData commands = new TsvData();
			// Skip(1).Take(Count - 1) keeps all values but the first. For example, values [X,
			// "stand", "p1"] become "stand\tp1\t", with every value followed by a tab.
			int valueCount = line.Count - 1;
			IEnumerable<string> args = line.Values.Skip(1).Take(valueCount);
			string tab = "";
			foreach (string arg in args)
			{
				tab += arg + "\t";
			}
			commands.Load(tab);
			// The inner command is always built with the R18 flag set, whatever isR18 was passed
			// in. A line that builds none gets a plain command that only advances.
			parseCommand = MakeCommand(commands.GetLine(0), true) ?? new ScenarioCommand();
			parseCommand.Initialize();
			if (this == null)
			{
				return null;
			}
			return this as CommandType;
		}

		public async Task Preload()
		{
			if (parseCommand != null)
			{
				IPreloadable preload = parseCommand as IPreloadable;
				if (preload != null)
				{
					await preload.Preload();
				}
			}
		}

		/// <summary>
		/// Called after each forwarded hook, so this command finishes or advances exactly when the
		/// inner one does.
		/// </summary>
		private void OnSetState()
		{
			state = parseCommand.state;
		}

		/// <summary>
		/// Left empty because the inner command is already initialized inside Instance.
		/// </summary>
		public override void Initialize()
		{
		}

		public override void OnStart(ScenarioMainModel model)
		{
			parseCommand.OnStart(model);
			OnSetState();
		}

		public override void OnExecute(ScenarioMainModel model, float delta)
		{
			parseCommand.OnExecute(model, delta);
			OnSetState();
		}

		public override void OnDead(ScenarioMainModel model)
		{
			parseCommand.OnDead(model);
			OnSetState();
		}

		public override void OnFinish(ScenarioMainModel model)
		{
			parseCommand.OnFinish(model);
			OnSetState();
		}

		/// <summary>
		/// Picks a loader factory by the first column. "face" is the only keyword whose factory
		/// does not receive the R18 flag.
		/// </summary>
		private ScenarioCommand MakeCommand(ILine lines, bool isR18)
		{
			// Without a loader no inner command can be built.
			if (commandLoader == null)
			{
				return null;
			}
			switch (lines.GetString(0, ""))
			{
			case "image":
				return commandLoader.MakeBG(lines, isR18);
			case "stand":
				return commandLoader.MakeStand(lines, isR18);
			case "face":
				return commandLoader.MakeFace(lines);
			case "bgm":
				return commandLoader.MakeBGM(lines, isR18);
			case "se":
				return commandLoader.MakeSoundEffect(lines, isR18);
			// Unknown keywords yield null.
			default:
				return null;
			}
		}
	}
}
