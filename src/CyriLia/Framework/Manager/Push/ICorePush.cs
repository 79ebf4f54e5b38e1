/*
 * Holds a push token and a push message, both typed as plain object.
 */
namespace CyriLia.Framework.Manager.Push
{
	public interface ICorePush
	{
		object Token { get; set; }
		object Message { get; set; }
	}
}
