/*
 * Carries one progress report from a build to its listeners as five values set once in the
 * constructor and read back through get-only properties.
 */
using System;
using System.Collections.Generic;

namespace MSIPatchBuilder
{
    /// <summary>
    /// One progress report of a build: its stage, the log lines of one type and the PatchFrom
    /// image being unpacked.
    /// </summary>
    public class PatchBuilderEventArgs : EventArgs
    {
        private PatchBuilder.BuildProgress status;
        private PatchBuilder.LogType logType;
        /// <summary>
        /// The list is stored by reference, not copied, so a later change to the list that was
        /// passed in is seen through Log.
        /// </summary>
        private List<string> log;
        private int currentPatchFromImage;
        private int totalPatchFromImage;

        /// <summary>
        /// No argument is checked, so a null log or a current count above the total reaches
        /// listeners unchanged.
        /// </summary>
        public PatchBuilderEventArgs(PatchBuilder.BuildProgress status, PatchBuilder.LogType logType, List<string> log, int currentPatchFromImage, int totalPatchFromImage)
        {
            this.status = status;
            this.logType = logType;
            this.log = log;
            this.currentPatchFromImage = currentPatchFromImage;
            this.totalPatchFromImage = totalPatchFromImage;
        }

        public PatchBuilder.BuildProgress Status
        {
            get { return status; }
        }

        public PatchBuilder.LogType LogType
        {
            get { return logType; }
        }

        public List<string> Log
        {
            get { return log; }
        }

        public int CurrentPatchFromImage
        {
            get { return currentPatchFromImage; }
        }

        public int TotalPatchFromImage
        {
            get { return totalPatchFromImage; }
        }
    }
}
