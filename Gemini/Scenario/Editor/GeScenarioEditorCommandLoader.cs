/*
 * Extends the command loader so each successfully built command gets a sequential line number. It
 * also records the source TSV line behind it, so Commands[n] is the line for the command whose
 * Line is n. Refresh resets both before reloading.
 */
using System.Collections.Generic;

namespace Gemini.Scenario.Editor
{
    /// <summary>
    /// エディタ用CommandLoader
    /// </summary>
    public class GeScenarioEditorCommandLoader : CommandLoader
    {
        public List<TsvData.ILine> Commands = new List<TsvData.ILine>();

        /// <summary>
        /// Counts only commands that were actually created, not every line passed in.
        /// </summary>
        private int commandCounter = 0;

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="model">Model</param>
        public GeScenarioEditorCommandLoader(ScenarioMainModel model)
            : base(model)
        {
        }

        /// <summary>
        /// リフレッシュ
        /// </summary>
        public void Refresh()
        {
            this.Commands.Clear();
            // Clearing both together keeps Commands indexes aligned with assigned Line numbers.
            this.commandCounter = 0;
        }

        /// <summary>
        /// コマンド生成
        /// </summary>
        public override ScenarioCommand MakeCommand(TsvData.ILine line, bool isR18 = false)
        {
            var count = this.commandCounter;
            var command = base.MakeCommand(line, isR18);
            if (command != null)
            {
                command.Line = count;
                this.Commands.Add(line);
                this.commandCounter++;
            }
            return command;
        }
    }
}
