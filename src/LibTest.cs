/*
 * Holds an empty static Test method; calling it does nothing.
 */
namespace SolneRo
{
	public static class LibTest
	{
		public static void Test()
		{
		}

	}
}
