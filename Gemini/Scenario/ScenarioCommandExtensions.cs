namespace Gemini.Scenario
{
	public static class ScenarioCommandExtensions
	{
		/// <summary>
		/// The command made ready for the loader, as its own type: Instance(loader) with the type
		/// taken from the command, which the loader's Make methods call it with.
		/// </summary>
		public static CommandType Instance<CommandType>(this CommandType command, CommandLoader loader, bool isR18 = false) where CommandType : ScenarioCommand
		{
			return command.Instance<CommandType>(loader, isR18);
		}
	}
}
