/*
 * Progress of a storage action: ready, running, finished, or cancelled.
 */
namespace Beware_of_the_Penguins
{
	public enum StorageActionStatus
	{
		Ready,
		InProgress,
		Complete,
		Canceled
	}
}
