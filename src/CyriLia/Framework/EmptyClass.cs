/*
 * Declares a class with no members and an empty public constructor.
 */
namespace CyriLia.Framework
{
	public class EmptyClass
	{
		public EmptyClass()
		{
		}
	}
}
