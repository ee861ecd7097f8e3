/*
 * A serializable settings object for one patch build. It holds the patch-from and patch-to setups,
 * output and working locations, patch metadata, launch arguments and build and logging flags. All
 * fields are public and start with defaults, so a new instance is already a complete
 * configuration.
 */
using System;
using System.Collections.Generic;

namespace MSIPatchBuilder
{
	[Serializable()]
	public class PersistentPatchBuilderConfiguration1
    {
		/// <summary>
		/// Several setups can be listed as patch sources, while only one target setup is held.
		/// </summary>
		public List<string> patchFromSetups = new List<string>();
        public string patchToSetup = "";

        public PatchFileMode patchFileMode = PatchFileMode.FileDeltas;
		public PatchClassification patchClasification;

        // Visual settings
        public bool silentBuild = false;
        public bool unattendedBuild = false;

        public string patchOutputDirectory = "";
		public string patchOutputFileName = "";

        public string workingDirectory = "";
        public bool deleteWorkingDirectoryIfAlreadyExists = false;

        // sizing mode
        public bool outputMSPFile = true;

        // advanced settings
        public bool allowRemoval = true;
        public string manufacturer = "";
        public string targetProductName = "";
        public string moreInfoUrl = "";
        public string description = "";
        public string displayName = "";

        // patch launch settings
		public string patchLauncherMSIArguments = "/QB";

        // Debugging settings
        public bool verboseLogging = true;
    }
}
