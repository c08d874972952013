/*
 * Declares one method returning an item's custom data as a string.
 */
namespace Water.Items
{
	public interface ICustomData
	{
		string GetCustomData();
	}
}
