/*
 * Collects objects created during string marshalling so they can be released together. When the
 * context is disposed, each disposable item in _clean_up_list is disposed in list order and other
 * items are skipped. There is no finalizer, so nothing is released unless Dispose is called.
 */
namespace msclr.interop
{
	using System;
	using System.Collections.Generic;

	internal class context_node_base
	{
		public context_node_base()
		{
		}

		/// <summary>
		/// Static flag, initialised to true, marking these conversions as needing a context.
		/// </summary>
		public static bool _Needs_Context = true;
	}

	// marshal_context: RAII object for managing CLI to/from
	// unmanaged type marshaling.
	internal class marshal_context : IDisposable
	{
		internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

		public marshal_context()
		{
		}

		private void CleanUp()
		{
			foreach (object item in _clean_up_list)
			{
				IDisposable disp = item as IDisposable;
				if (disp != null)
					disp.Dispose();
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				CleanUp();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
