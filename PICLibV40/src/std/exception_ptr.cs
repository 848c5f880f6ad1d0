/*
 * An opaque 8-byte exception_ptr whose copy and destruction are delegated to native routines
 * through raw pointers.
 */
namespace std
{
	using System.Runtime.InteropServices;

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct exception_ptr
	{
		public static unsafe void CopyFrom(exception_ptr* destination, exception_ptr* source)
		{
			Module1.__ExceptionPtrCopy(destination, source);
		}

		public static unsafe void Destroy(exception_ptr* target)
		{
			Module1.__ExceptionPtrDestroy(target);
		}
	}
}
