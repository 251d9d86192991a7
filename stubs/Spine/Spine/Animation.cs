// Stand-in for the Spine runtime's Animation: a named animation and its length in seconds. The
// stand-in draws nothing, so an animation holds no timelines.
namespace Spine
{
	public class Animation
	{
		public string Name { get; private set; }
		public float Duration { get; set; }

		public Animation(string name, float duration)
		{
			Name = name;
			Duration = duration;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
