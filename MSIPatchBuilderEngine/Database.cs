/*
 * Wraps msi.dll so callers open an installer database file, open Views on it from query text, and
 * write changes back with Commit. Every native return code goes through Installer.ThrowOnError, so
 * a failed call throws Win32Exception. The database handle stays in an MSIHandle until Dispose,
 * and each View gets its own handle.
 */
using System;
using System.Runtime.InteropServices;

namespace MSIPatchBuilder
{
	/// <summary>
	/// An open installer database; Dispose closes it without committing.
	/// </summary>
	class Database : IDisposable
	{
		/// <summary>
		/// The MSIDBOPEN_* persist modes of MsiOpenDatabase.
		/// </summary>
		public enum OpenMode
		{
			ReadOnly = 0,
			Direct = 2
		}

		[DllImport("msi.dll", CharSet = CharSet.Auto)]
		private static extern uint MsiOpenDatabase(string szDatabasePath, IntPtr szPersist, out IntPtr phDatabase);

		[DllImport("msi.dll", CharSet = CharSet.Auto)]
		private static extern uint MsiDatabaseOpenView(IntPtr hDatabase, string szQuery, out IntPtr phView);

		[DllImport("msi.dll", CharSet = CharSet.Auto)]
		private static extern uint MsiDatabaseCommit(IntPtr hDatabase);

		private MSIHandle m_handle;

		public Database(string fileName, OpenMode mode)
		{
			IntPtr handle;
			// The mode is passed as a pointer-sized number, the form MsiOpenDatabase accepts for
			// its predefined persist modes.
			Installer.ThrowOnError(MsiOpenDatabase(fileName, (IntPtr)mode, out handle));
			m_handle = new MSIHandle(handle);
		}

		public View OpenView(string query)
		{
			IntPtr handle;
			Installer.ThrowOnError(MsiDatabaseOpenView(m_handle.Handle, query, out handle));
			return new View(handle);
		}

		public void Commit()
		{
			Installer.ThrowOnError(MsiDatabaseCommit(m_handle.Handle));
		}

		public void Dispose()
		{
			m_handle.Dispose();
		}
	}
}
