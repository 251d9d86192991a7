// Stand-in for the platform SDK's (obsolete) task event of its dialogs. Part of the plain
// sign-in/billing stand-in.
using System;

namespace TORVATRA.Unity
{
	[Obsolete("use TORVATRA.Unity.SdkPlugin instead.")]
	public class TaskEventArgs : EventArgs
	{
		public TaskEventType type { get; private set; }
		public TaskEventClassType classType { get; private set; }

		public TaskEventArgs(TaskEventType type, TaskEventClassType classType)
		{
			this.type = type;
			this.classType = classType;
		}
	}
}
