using System.ComponentModel;

namespace MSIPatchBuilder
{
	/// <summary>
	/// Checks the return codes of the Windows Installer functions.
	/// </summary>
	static class Installer
	{
		public const uint ERROR_SUCCESS = 0;
		public const uint ERROR_NO_MORE_ITEMS = 259;
		public const uint ERROR_MORE_DATA = 234;

		/// <summary>
		/// Throws for any return code other than ERROR_SUCCESS.
		/// </summary>
		public static void ThrowOnError(uint returnCode)
		{
			if (returnCode != ERROR_SUCCESS)
			{
				throw new Win32Exception((int)returnCode);
			}
		}
	}
}
