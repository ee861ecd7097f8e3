using System;
using System.Runtime.InteropServices;
using System.Text;

namespace MSIPatchBuilder
{
	/// <summary>
	/// One row fetched from a View, or the values for a query's ? markers; fields are numbered from 1.
	/// </summary>
	class Record : IDisposable
	{
		[DllImport("msi.dll", CharSet = CharSet.Auto)]
		private static extern uint MsiRecordGetString(IntPtr hRecord, uint iField, StringBuilder szValueBuf, ref uint pcchValueBuf);

		[DllImport("msi.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr MsiCreateRecord(uint cParams);

		[DllImport("msi.dll", CharSet = CharSet.Auto)]
		private static extern uint MsiRecordSetString(IntPtr hRecord, uint iField, string szValue);

		private MSIHandle m_handle;

		public Record(IntPtr handle)
		{
			m_handle = new MSIHandle(handle);
		}

		/// <summary>
		/// A new record holding the values as fields 1, 2 and so on.
		/// </summary>
		public Record(params string[] values)
		{
			m_handle = new MSIHandle(MsiCreateRecord((uint)values.Length));
			for (uint field = 1; field <= values.Length; field++)
			{
				Installer.ThrowOnError(MsiRecordSetString(m_handle.Handle, field, values[field - 1]));
			}
		}

		public IntPtr Handle
		{
			get { return m_handle.Handle; }
		}

		/// <summary>
		/// The first call asks for the length with an empty buffer, the second reads the value.
		/// </summary>
		public string GetString(uint field)
		{
			uint length = 0;
			StringBuilder value = new StringBuilder();
			uint returnCode = MsiRecordGetString(m_handle.Handle, field, value, ref length);
			if (returnCode == Installer.ERROR_MORE_DATA)
			{
				length++;
				value = new StringBuilder((int)length);
				returnCode = MsiRecordGetString(m_handle.Handle, field, value, ref length);
			}
			Installer.ThrowOnError(returnCode);
			return value.ToString();
		}

		public void Dispose()
		{
			m_handle.Dispose();
		}
	}
}
