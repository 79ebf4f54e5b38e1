/*
 * Declares the public class DraleTo, which has no members.
 */
namespace DraleTo
{
	public class DraleTo
	{
	}
}
