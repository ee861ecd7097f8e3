/*
 * Owns one native MSI handle and closes it through msi.dll on Dispose, passing the close result to
 * Installer.ThrowOnError so that a failed close is reported.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace MSIPatchBuilder
{
	class MSIHandle : IDisposable
	{
		[DllImport("msi.dll", CharSet = CharSet.Auto)]
		private static extern uint MsiCloseHandle(IntPtr handle);

		private IntPtr m_handle = IntPtr.Zero;

		public MSIHandle(IntPtr handle)
		{
			m_handle = handle;
		}

		~MSIHandle()
		{
			Dispose(false);
		}

        public IntPtr Handle
        {
            get
            {
                return m_handle;
            }
            set
            {
                m_handle = value;
            }
        }

		public void Dispose() 
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				GC.SuppressFinalize(this);

				if (m_handle != IntPtr.Zero)
				{
					Installer.ThrowOnError(MsiCloseHandle(m_handle));
				}
				// Resetting to zero only after a successful close means a repeated Dispose skips
				// the native call.
				m_handle = IntPtr.Zero;
			}
        }
	}
}
