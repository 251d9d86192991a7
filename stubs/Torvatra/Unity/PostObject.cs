// Stand-in for the platform SDK's body of a post request. Part of the plain sign-in/billing stand-in.
namespace TORVATRA.Unity
{
	public class PostObject<T>
	{
		public T data { get; private set; }

		public PostObject(T data)
		{
			this.data = data;
		}
	}
}
