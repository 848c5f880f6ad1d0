/*
 * Owns native string buffers handed to unmanaged code. NativeAnsiString frees its buffer through
 * Module1.FreeBuffer on either dispose path. UnicodeStringHandle copies a managed string into
 * HGlobal memory, writes that pointer into the caller's slot, and frees it on Dispose.
 */
namespace msclr.interop
{
	using System;
	using System.Runtime.InteropServices;

	internal unsafe class NativeAnsiString : context_node_base, IDisposable
	{
		private sbyte* _ptr;

		private void ReleaseOnDispose()
		{
			Module1.FreeBuffer(_ptr);
		}

		private void ReleaseOnFinalize()
		{
			Module1.FreeBuffer(_ptr);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				ReleaseOnDispose();
			}
			else
			{
				ReleaseOnFinalize();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	internal unsafe class UnicodeStringHandle : context_node_base, IDisposable
	{
		private IntPtr _ip;

		/// <summary>
		/// The pointer written to *_to_object stays valid only until this handle is disposed.
		/// </summary>
		public UnicodeStringHandle(char** _to_object, string _from_object)
		{
			_ip = Marshal.StringToHGlobalUni(_from_object);
			*_to_object = (char*)_ip.ToPointer();
		}

		private void free_helper()
		{
			// StringToHGlobalUni returns zero for a null string, and this check skips freeing in
			// that case.
			if (_ip != IntPtr.Zero)
				Marshal.FreeHGlobal(_ip);
		}

		protected virtual void Dispose(bool disposing)
		{
			free_helper();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
