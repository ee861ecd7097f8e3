using System;
using System.Runtime.InteropServices;

namespace MSIPatchBuilder
{
	/// <summary>
	/// A query opened on a Database; Fetch returns null once no row is left.
	/// </summary>
	class View : IDisposable
	{
		[DllImport("msi.dll", CharSet = CharSet.Auto)]
		private static extern uint MsiViewExecute(IntPtr hView, IntPtr hRecord);

		[DllImport("msi.dll", CharSet = CharSet.Auto)]
		private static extern uint MsiViewFetch(IntPtr hView, out IntPtr phRecord);

		private MSIHandle m_handle;

		public View(IntPtr handle)
		{
			m_handle = new MSIHandle(handle);
		}

		public void Execute()
		{
			Installer.ThrowOnError(MsiViewExecute(m_handle.Handle, IntPtr.Zero));
		}

		/// <summary>
		/// Runs the query with the values in place of its ? markers, in order.
		/// </summary>
		public void Execute(params string[] parameters)
		{
			using (Record record = new Record(parameters))
			{
				Installer.ThrowOnError(MsiViewExecute(m_handle.Handle, record.Handle));
			}
		}

		public Record Fetch()
		{
			IntPtr handle;
			uint returnCode = MsiViewFetch(m_handle.Handle, out handle);
			if (returnCode == Installer.ERROR_NO_MORE_ITEMS)
			{
				return null;
			}
			Installer.ThrowOnError(returnCode);
			return new Record(handle);
		}

		public void Dispose()
		{
			m_handle.Dispose();
		}
	}
}
