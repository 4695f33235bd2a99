// Stand-in for System.Runtime.InteropServices.Marshal.ReleaseComObject, compiled into RemotePrint
// when it is not built on Windows: Mono's refuses any object that is not a COM object, and the
// Excel stand-in's objects are plain ones. A type in the compilation takes the framework's place.
namespace System.Runtime.InteropServices
{
	internal static class Marshal
	{
		public static int ReleaseComObject(object o)
		{
			if (o != null && o.GetType().Namespace == "Excel")
				return 0;
			throw new ArgumentException("The object's type must be __ComObject or derived from __ComObject.", "o");
		}
	}
}
