/*
 * Exposes the native UiCreatePatchPackageW function of PatchWiz.dll to managed code as a static
 * method.
 */
using System;
using System.Runtime.InteropServices;

namespace MSIPatchBuilder
{
    public static class PatchWiz
    {
        /// <summary>
        /// CharSet.Unicode marshals each string argument as UTF-16, as the wide-character W entry
        /// point expects.
        /// </summary>
        [DllImport ( @"C:\Program Files\Microsoft Platform SDK\Samples\SysMgmt\Msi\Patching\PatchWiz.dll", EntryPoint = "UiCreatePatchPackageW", CharSet = CharSet.Unicode )]
        public static extern int UiCreatePatchPackageW ( string szPcpPath, string szPatchPath, string szLogPath, IntPtr hwndStatus, string szTempFolder, int fRemoveTempFolderContents );
    }
}
