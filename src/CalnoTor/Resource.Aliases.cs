// The parts that were built as their own Android libraries read their resource ids through a Resource class of their
// own namespace. In the one app assembly those ids are the app's (CalnoTor.Resource): these classes hand them on.
namespace CyriLia.Framework
{
	public class Resource : global::CalnoTor.Resource
	{
	}
}

namespace IXVELIOMenuStandard.Droid
{
	public class Resource : global::CalnoTor.Resource
	{
	}
}

namespace NorvaNex.Android
{
	public class Resource : global::CalnoTor.Resource
	{
	}
}
