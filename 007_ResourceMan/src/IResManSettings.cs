/*
 * Interface with a single method that returns the resources root as a string.
 */
namespace ResourceMan
{
	public interface IResManSettings
	{
		string GetResourcesRoot();
	}
}
