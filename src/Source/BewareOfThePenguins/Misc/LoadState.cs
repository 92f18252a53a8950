/*
 * Loading progress: not started, under way, or finished.
 */
namespace Beware_of_the_Penguins
{
	public enum LoadState
	{
		NotLoaded,
		Loading,
		Loaded
	}
}
