/*
 * A serializable patch-build settings layout that keeps the setup locations, output, file mode,
 * removal flag, metadata and launch options of PersistentPatchBuilderConfiguration1. It drops that
 * class's build, working-directory and logging flags and adds an install-confirmation flag.
 */
using System;
using System.Collections.Generic;

namespace MSIPatchBuilder
{
	[Serializable()]
    public class PersistentPatchBuilderConfiguration2
    {
		public PatchClassification patchClasification;

        public string patchOutputDirectory = "";
        public string patchOutputFileName = "";

        // sizing mode
        public bool outputMSPFile = true;
        public PatchFileMode patchFileMode = PatchFileMode.FileDeltas;

        // advanced settings
        public bool allowRemoval = true;
        public string manufacturer = "";
        public string productName = "";
        public string moreInfoUrl = "";
        public string displayName = "";

		// patch launch settings
		public string msiExecArguments = "/QB";
		public bool displayInstalConfirmation = true;

        // setup locations
		public List<string> patchFromSetups = new List<string>();
        public string patchToSetup = "";
    }
}
