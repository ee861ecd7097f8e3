/*
 * Builds a Windows Installer minor-upgrade patch on a BackgroundWorker thread, using one or more
 * older MSI setups and one newer MSI setup. StartBuild stores the configuration and captures the
 * caller's SynchronizationContext. Worker_DoWork then runs fixed steps in order: prepare a
 * temporary working directory, make administrative images with msiexec, fill a PCP template
 * database, run msimsp, wrap the patch with an embedded launcher, and copy results out. Every
 * message goes through OnBuildProgress, which appends to the shared log list and posts an event to
 * subscribers on the captured context. An Error-level message throws PatchBuilderSilentException,
 * which unwinds to Worker_DoWork, where the working tree is removed and the log is written out.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32;
using System.Reflection;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;

namespace MSIPatchBuilder
{
    /// <summary>
    /// Holds per-build state in fields that StartBuild resets and the worker thread then fills in;
    /// an instance runs one build at a time because it owns a single BackgroundWorker.
    /// </summary>
    public class PatchBuilder
    {
        /// <summary>
        /// Stages reported in each event and through Progress. Worker_DoWork assigns them in
        /// declaration order from PreparingTemporaryBuildEnvironment to Complete, and sets Error
        /// from its catch block when any step throws.
        /// </summary>
        public enum BuildProgress
        { 
            PreparingTemporaryBuildEnvironment,
            CreatingPatchFromImage,
            CreatingPatchToImage,
            BuildingMSIPatchTemplate,
            BuildingPatch,
            PackagingPatchIntoRedistributable,
            CopyingOutputFiles,
            Error,
            Complete
        }
        
        /// <summary>
        /// Severity of a message. Error is more than a label: LogOutput and LogMSILogFile throw
        /// PatchBuilderSilentException after reporting an Error, which ends the build.
        /// </summary>
        public enum LogType
        { 
            Information,
            Warning,
            Error
        }

        /// <summary>
        /// Every reported line as timestamp, tab, padded type, tab, text. StartBuild replaces it
        /// with a new list, and it is written to the output directory when the worker finishes.
        /// </summary>
        List<string> log;
        /// <summary>
        /// Current stage, copied into each event, so a message carries the stage that was running
        /// when it was raised.
        /// </summary>
        BuildProgress progress;
        /// <summary>
        /// One-based index of the PatchFrom setup being imaged, and below it the total count.
        /// CreatePatchFromImages sets both, and every event carries them, so a listener can show,
        /// for example, image 2 of 3.
        /// </summary>
        int currentPatchFromImage;
        int totalPatchFromImage;
        
        public delegate void BuildProgressEvent(Object sender, PatchBuilderEventArgs e);
        /// <summary>
        /// Raised through Post on the context captured by StartBuild. Handlers therefore run
        /// asynchronously, after the message was queued, on the thread that started the build when
        /// that thread has a context such as a UI thread.
        /// </summary>
        public event BuildProgressEvent BuildStatusUpdateEvent;
        /// <summary>
        /// Captured from SynchronizationContext.Current in StartBuild; OnBuildProgress posts every
        /// event through it.
        /// </summary>
        SynchronizationContext synchronizationContext;
        /// <summary>
        /// Stays false until PrepareTemporaryBuildEnvironment has dealt with any existing working
        /// directory. A build that stops because a non-empty directory may not be deleted therefore
        /// leaves that directory untouched during clean-up.
        /// </summary>
        bool allowCleanUpTemporaryBuildEnvironment;
        /// <summary>
        /// Runs Worker_DoWork off the calling thread; its DoWork handler is attached once in the
        /// constructor.
        /// </summary>
        BackgroundWorker worker = new BackgroundWorker();
        PatchBuilderConfiguration patchBuilderConfiguration;
        /// <summary>
        /// Paths under the working directory, all set by PrepareTemporaryBuildEnvironment;
        /// directory paths end with a backslash so file names can be appended directly.
        /// </summary>
        string workingDirectory;
        string patchFromWorkingDirectory;
        string patchToWorkingDirectory;
        string patchConfigurationFileName;
        string patchLauncherFileName;
        /// <summary>
        /// Output file of msimsp. It is later passed to the launcher and, when OutputMSPFile is
        /// still set, copied out with an .msp extension.
        /// </summary>
        string patchFileName;
        string msiMspWorkingDirectory;
        /// <summary>
        /// Set by CancelBuild and polled by Worker_DoWork only between steps, so a running msiexec
        /// or msimsp step completes before cancellation takes effect.
        /// </summary>
        bool buildCancelled;
        /// <summary>
        /// Fixed location of msimsp.exe under the Program Files folder; BuildPatch starts it from
        /// here.
        /// </summary>
        string msiMspFile = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\MSI Patch Builder\\Microsoft Windows Installer 3.1 Patch Tools\\msimsp.exe";

        /// <summary>
        /// Wires the worker once, so repeated StartBuild calls reuse the same handler.
        /// </summary>
        public PatchBuilder()
        {
            worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
        }
        
        private List<string> LoadLogFile(string LogFileName) 
        {
            using(StreamReader sr = new StreamReader(LogFileName))
            {
                List<string> outputLines = new List<string>();
                string line;
                while((line = sr.ReadLine()) != null)
                {
                    outputLines.Insert(0, line);
                }
                return outputLines;
            }
        }

        /// <summary>
        /// Reports a message and, for Error, throws PatchBuilderSilentException after sending it.
        /// Callers therefore write LogOutput(LogType.Error, ...) in place of a throw statement, and
        /// code after such a call runs only when its check passed. An empty message is not
        /// reported, but an Error still throws.
        /// </summary>
        private void LogOutput(LogType logType, string output)
        {
            if (!string.IsNullOrEmpty(output)) 
            {
                OnBuildProgress(logType, output);
            }
            if(logType==LogType.Error)
            {
                 throw new PatchBuilderSilentException();
            }
        }

        /// <summary>
        /// Dumps an MSI tool's log file into the build log. A missing file is reported as an Error,
        /// which throws from LogOutput and ends the build before the content overload runs.
        /// </summary>
        private void LogMSILogFile(string msiToolDescription, LogType logType, string fileName)
        {
            if (!File.Exists(fileName))
            {
                LogOutput(LogType.Error, "MSI log file " + fileName + " does not exist as expected.  This is likely to have occured because of another error");
                return;
            }
            // File.ReadAllLines keeps file order, so the block shows lines as the tool wrote them.
            LogMSILogFile(msiToolDescription, logType, new List<string>(File.ReadAllLines(fileName)));
        }

        /// <summary>
        /// Brackets the lines between start and finish markers, indents each by six spaces and
        /// drops blank lines. The given logType applies to every line, and Error also reports a
        /// failure summary and throws. This is how callers turn a non-zero exit code into a failed
        /// build after the tool's log is already visible.
        /// </summary>
        private void LogMSILogFile(string msiToolDescription, LogType logType, List<string> output)
        {
            OnBuildProgress(logType, "Starting " + msiToolDescription + " log file block");
            foreach (string line in output)
            {
                if (!string.IsNullOrEmpty(line))
                {
                    OnBuildProgress(logType, "      " + line);
                }
            }
            OnBuildProgress(logType, "Finished " + msiToolDescription + " log file block");
            
            if (logType == LogType.Error)
            {
                OnBuildProgress(logType, "MSI component " + msiToolDescription + " failed with error. Review the log above for more details");
                throw new PatchBuilderSilentException();
            }         
        }

        /// <summary>
        /// Used only for exceptions other than PatchBuilderSilentException, whose message has
        /// already been reported.
        /// </summary>
        private void LogException(Exception exception)
        {
            OnBuildProgress(LogType.Error, "Unhandled system exception: " + exception.Message);
        }
    
        /// <summary>
        /// Every returned label is eleven characters, the length of Information, so the text after
        /// the following tab starts in the same column for each type.
        /// </summary>
        private string LogTypeToString(LogType logType)
        {
            switch (logType)
            {
                case LogType.Information:
                    return "Information";
                
                case LogType.Warning:
                    return "Warning    ";
                
                case LogType.Error:
                    return "Error      ";
                
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Maps the classification to the text written to the PatchMetadata Classification row. A
        /// value outside the six cases throws NotSupportedException, which fails the build as an
        /// unhandled exception.
        /// </summary>
        private string PatchClassficationToString(PatchClassification patchClassification)
        {
            switch (patchClassification)
            {
                case PatchClassification.CriticalUpdate:
                    return "critical update";

                case PatchClassification.Hotfix:
                    return "hotfix";

                case PatchClassification.SecurityRollup:
                    return "security rollup";

                case PatchClassification.ServicePack:
                    return "service pack";

                case PatchClassification.Update:
                    return "update";

                case PatchClassification.UpdateRollup:
                    return "update rollup";

                default:
                    throw new NotSupportedException();
            }

        }
        
        /// <summary>
        /// Derives every working path from the configured directory plus a fixed MSIPatchBuilder
        /// subfolder, then makes sure the build starts from an empty tree. For example, a
        /// configured C:\Temp gives C:\Temp\MSIPatchBuilder\ with subfolders PatchFroms\, PatchTo\
        /// and MsiMsp\.
        /// </summary>
        void PrepareTemporaryBuildEnvironment()
        {
            string configuredWorkingDirectory = new PatchBuilderSystemConfiguration().WorkingDirectory;
            workingDirectory = configuredWorkingDirectory + "\\MSIPatchBuilder\\";
            patchFromWorkingDirectory = workingDirectory + "PatchFroms\\";
            patchToWorkingDirectory = workingDirectory + "PatchTo\\";
            patchConfigurationFileName = workingDirectory + "Patch.pcp";
            patchLauncherFileName = workingDirectory + "PatchLauncher.exe";
            patchFileName = workingDirectory + "ptc.dat";
            msiMspWorkingDirectory = workingDirectory + "MsiMsp\\";

            LogOutput(LogType.Information, "Sarting the prepation of the temporary build environment in directory " + workingDirectory);

            // The check comes after the paths are built. With an empty setting the derived path is
            // just \MSIPatchBuilder\, and this Error stops the build before anything is created.
            if(string.IsNullOrEmpty(configuredWorkingDirectory))
            {
                LogOutput(LogType.Error, "The working directory specified is null or empty");
            }

            // Three cases follow. If the directory is absent, it is created below. If it is empty,
            // it is deleted and recreated. If it holds anything, it is deleted recursively only
            // when DeleteWorkingDirectory is set; otherwise the build fails.
            if (Directory.Exists(workingDirectory))
            {
                if (Directory.GetFiles(workingDirectory).Length > 0 || Directory.GetDirectories(workingDirectory).Length > 0)
                {
                    if (new PatchBuilderSystemConfiguration().DeleteWorkingDirectory)
                    {
                        LogOutput(LogType.Warning, "Temporary build directory " + workingDirectory + " exists and contains files. Attempting to delete...");
                        // Recursive delete removes the whole previous tree, including images and
                        // outputs left by an earlier build.
                        Directory.Delete(workingDirectory, true);
                    }
                    else
                    {
                        // This Error throws, so the existing directory is kept and clean-up stays
                        // disabled for it.
                        LogOutput(LogType.Error, "Temporary build directory " + workingDirectory + " exists and contains directories or files. Enable Delete working directory in Tools|Options to automatically delete this directory.");
                    }
                }
                else
                {
                    LogOutput(LogType.Warning, "Temporary build directory " + workingDirectory + " exists but does not contain any files so it is being deleted.");
                    // Non-recursive Delete succeeds here because the directory was just found to
                    // hold no files or subdirectories.
                    Directory.Delete(workingDirectory);
                }
            }
            // Set only after the existing-directory checks, so clean-up never removes a directory
            // this build refused to delete.
            allowCleanUpTemporaryBuildEnvironment = true;

            LogOutput(LogType.Information, "Creating working directory " + workingDirectory);
            // CreateDirectory also creates missing parents, but each folder is created and logged
            // in its own call.
            Directory.CreateDirectory(workingDirectory);

            LogOutput(LogType.Information, "Creating target working directory " + patchFromWorkingDirectory);
            Directory.CreateDirectory(patchFromWorkingDirectory);

            LogOutput(LogType.Information, "Creating upgrade working directory " + patchToWorkingDirectory);
            Directory.CreateDirectory(patchToWorkingDirectory);

            LogOutput(LogType.Information, "Creating MSI\\MSP working directory " + msiMspWorkingDirectory);
            Directory.CreateDirectory(msiMspWorkingDirectory);

            LogOutput(LogType.Information, "Completed the preparation of the temporary build environment");

        }

        /// <summary>
        /// Makes an administrative image of each PatchFrom setup in its own numbered folder. With
        /// two setups the images land in PatchFroms\1\ and PatchFroms\2\. BuildingMSIPatchTemplate
        /// relies on these numbers when it rebuilds the same paths from the index.
        /// </summary>
        private void CreatePatchFromImages()
        {
            // An empty list fails the build here, before the counters are set.
            if (patchBuilderConfiguration.PatchFromSetups.Count < 1)
            {
                LogOutput(LogType.Error, "PatchFromSetups must contain at least one MSI installer");
            }

            currentPatchFromImage = 0;
            totalPatchFromImage = patchBuilderConfiguration.PatchFromSetups.Count;

            int counter = 0;
            foreach (string patchFromMSI in patchBuilderConfiguration.PatchFromSetups)
            {
                counter++;
                // Published before the work starts, so events raised for this setup report it as
                // the current image.
                currentPatchFromImage = counter;

                LogOutput(LogType.Information, "Running silent administrative installation of PatchFrom MSI " + patchFromMSI);

                // A missing setup throws FileNotFoundException instead of calling LogOutput. It
                // reaches Worker_DoWork as an unhandled exception, and its message is logged with
                // that prefix.
                if (!File.Exists(patchFromMSI))
                {
                    throw new FileNotFoundException("PatchFrom setup " + patchFromMSI + " file not found");
                }

                string patchFromDirectory = patchFromWorkingDirectory + counter + "\\";
                LogOutput(LogType.Information, "Creating PatchFromWorkingDirectory " + patchFromDirectory);
                Directory.CreateDirectory(patchFromDirectory);

                Process administrativeInstallationProcess = new Process();
                administrativeInstallationProcess.StartInfo.FileName = "msiexec.exe";
                // msiexec /qn runs without UI, /a unpacks the setup into TARGETDIR as an
                // administrative installation, and /Liwe logs information, warnings and errors to
                // setup.log in the same folder. TARGETDIR has its trailing backslash trimmed, so
                // no backslash sits directly before the closing quote, where it could be read as
                // escaping it.
                administrativeInstallationProcess.StartInfo.Arguments = "/qn /a \"" + patchFromMSI + "\" TARGETDIR=\"" + patchFromDirectory.TrimEnd('\\') + "\" /Liwe \"" + patchFromDirectory + "setup.log\"";
                administrativeInstallationProcess.StartInfo.UseShellExecute = false;
                administrativeInstallationProcess.StartInfo.RedirectStandardOutput = true;

                LogOutput(LogType.Information, "Execting MSI command: " + administrativeInstallationProcess.StartInfo.Arguments);
                administrativeInstallationProcess.Start();
                // WaitForExit blocks the worker thread until msiexec ends, so the log and exit
                // code are final when read below.
                administrativeInstallationProcess.WaitForExit();

                // The log is always shown as Information first and the exit code is checked
                // afterwards, so a failure still leaves msiexec's own log in the build log.
                LogMSILogFile("Patch from image " + counter + " log file", LogType.Information, patchFromDirectory + "setup.log");

                if (administrativeInstallationProcess.ExitCode != 0)
                {
                    // This Error throws and stops the loop, so later setups are not imaged.
                    LogOutput(LogType.Error, "Patch from image " + counter + " failed. Review the log above for more details");
                }
            }
        }

        /// <summary>
        /// Same administrative installation as for each PatchFrom setup, into the single PatchTo
        /// folder. Here the exit code picks the log type: a non-zero code makes LogMSILogFile dump
        /// the log and then throw.
        /// </summary>
        private void CreatePatchToImage()
        {
        
            LogOutput(LogType.Information, "Running silent administrative installation of PatchTo MSI " + patchBuilderConfiguration.PatchToSetup);

            if (!File.Exists(patchBuilderConfiguration.PatchToSetup))
            {
                throw new FileNotFoundException("PatchTo setup " + patchBuilderConfiguration.PatchToSetup + " file not found");
            }

            Process administrativeInstallationProcess = new Process();
            administrativeInstallationProcess.StartInfo.FileName = "msiexec.exe";
            administrativeInstallationProcess.StartInfo.Arguments = "/qn /a \"" + patchBuilderConfiguration.PatchToSetup + "\" TARGETDIR=\"" + patchToWorkingDirectory.TrimEnd('\\') + "\" /Liwe \"" + patchToWorkingDirectory + "setup.log\"";
            administrativeInstallationProcess.StartInfo.UseShellExecute = false;
            administrativeInstallationProcess.StartInfo.RedirectStandardOutput = true;

            LogOutput(LogType.Information, "Execting MSI command: " + administrativeInstallationProcess.StartInfo.Arguments);
            administrativeInstallationProcess.Start();
            administrativeInstallationProcess.WaitForExit();
            
            if(administrativeInstallationProcess.ExitCode == 0)
            {
                LogMSILogFile("Patch to image log file", LogType.Information, patchToWorkingDirectory + "setup.log");
            }
            else
            {
                LogMSILogFile("Patch to image log file", LogType.Error, patchToWorkingDirectory + "setup.log");
            }

        }

        /// <summary>
        /// Adds one TargetImages row for an unpacked PatchFrom image, keyed target plus Order, so
        /// Order 2 gives target2 with Order 2. Its Upgraded column is the literal upgrade, the key
        /// AddPatchToToPatchConfiguration gives the single UpgradedImages row. Every target is
        /// therefore compared against that one upgraded image.
        /// </summary>
        private void AddPatchFromToPatchConfiguration(Database database, string directory, int Order)
        {
            LogOutput(LogType.Information, "Adding 'Patch From " + Order + "' to patch template 'TargetImages'");
            
            if (string.IsNullOrEmpty(directory))
            {
                throw new ArgumentException();
            }

            if(Order < 1)
            {
                throw new ArgumentException("Order");
            }

            // A missing .msi is an Error, which throws, so the indexing below runs only when at
            // least one file matched; if several match, the first one returned is used.
            if(Directory.GetFiles(directory, "*.msi").Length == 0)
            {
                LogOutput(LogType.Error, "A Patch From file with a *.msi extension was not found");
            }
            string patchableMSIFileName = Directory.GetFiles(directory, "*.msi")[0];

            if (!File.Exists(patchableMSIFileName))
            {
                throw new FileNotFoundException("Patchable PatchTo \"" + patchableMSIFileName + "\" MSI installer not found");
            }

            // The MSI path is bound through the question-mark parameter, while Order is an int
            // checked above, so only those two values reach the query.
            using (View targetImagesView = database.OpenView("INSERT INTO `TargetImages` (`Target`, `MsiPath`, `Upgraded`, `Order`, `IgnoreMissingSrcFiles`) VALUES ('target" + Order + "', ?, 'upgrade', " + Order + ", 0)"))
            {
                targetImagesView.Execute(patchableMSIFileName);
            }
        }

        private void AddPatchToToPatchConfiguration(Database database, string directory)
        {
            LogOutput(LogType.Information, "Adding Patch To to patch template 'UpgradeImages'");

            if (string.IsNullOrEmpty(directory))
            {
                throw new ArgumentException();
            }

            if (Directory.GetFiles(directory, "*.msi").Length == 0)
            {
                LogOutput(LogType.Error, "A Patch To file with a *.msi extension was not found");
            }
            string patchableMSIFileName = Directory.GetFiles(directory, "*.msi")[0];

            if (!File.Exists(patchableMSIFileName))
            {
                throw new FileNotFoundException("Patchable PatchFrom \"" + patchableMSIFileName + "\" MSI installer not found");
            }

            // Inserts the one UpgradedImages row, keyed upgrade, that every TargetImages row
            // refers to; the MSI path is bound through the parameter.
            using (View upgradedImagesView = database.OpenView("INSERT INTO `UpgradedImages` (`Upgraded`, `MsiPath`, `Family`) VALUES ('upgrade', ?, 'fam1')"))
            {
                upgradedImagesView.Execute(patchableMSIFileName);
            }
        }

        /// <summary>
        /// Changes the Value of an existing Properties row. Execute binds value then name, in the
        /// order the question marks appear. An UPDATE affects only rows already in the template, so
        /// a name the template lacks changes nothing.
        /// </summary>
        private void UpdatePatchTemplateTableProperties(Database database, string name, string value)
        {
            LogOutput(LogType.Information, "Setting MSI patch template 'Properties' '" + name + "' to '" + value + "'");
            using (View propertiesView = database.OpenView("UPDATE `Properties` SET `Value` = ? WHERE `Name` = ?"))
            {
                propertiesView.Execute(value, name);
            }
        }

        /// <summary>
        /// Same pattern for the PatchMetadata table, whose key column is Property rather than Name.
        /// </summary>
        private void UpdatePatchTemplateTablePatchMetadata(Database database, string name, string value)
        {
            LogOutput(LogType.Information, "Setting MSI patch template 'PatchMetadata' '" + name + "' to '" + value + "'");
            using (View propertiesView = database.OpenView("UPDATE `PatchMetadata` SET `Value` = ? WHERE `Property` = ?"))
            {
                propertiesView.Execute(value, name);
            }
        }

        /// <summary>
        /// Extracts the embedded PCP template, opens it in Direct mode, writes properties and
        /// metadata, then the image rows, and commits. Each required field is checked just before
        /// it is written. A failed check throws inside the try, so Commit is skipped while the
        /// finally still logs and disposes the handle.
        /// </summary>
        private void BuildingMSIPatchTemplate()
        {
            LogOutput(LogType.Information, "Sarting the build of the patch configuration file");

            ExtractAndSavePatchTemplate(patchConfigurationFileName);

            LogOutput(LogType.Information, "Opening Direct mode MSI database handle to patch configuration file " + patchConfigurationFileName);

            Database database = new Database(patchConfigurationFileName, Database.OpenMode.Direct);
            try
            {
                // A new GUID for each build, in the b format with braces and upper-cased, for
                // example {0F8FAD5B-D9CB-469F-A165-70867728950E}.
                UpdatePatchTemplateTableProperties(database, "PatchGUID", Guid.NewGuid().ToString("b").ToUpper());
                // WholeFiles writes 1 and FileDeltas writes 0 to IncludeWholeFilesOnly; any other
                // mode throws NotSupportedException.
                switch(patchBuilderConfiguration.PatchFileMode)
                {
                    case PatchFileMode.WholeFiles:
                        UpdatePatchTemplateTableProperties(database, "IncludeWholeFilesOnly", "1");
                        break;

                    case PatchFileMode.FileDeltas:
                        UpdatePatchTemplateTableProperties(database, "IncludeWholeFilesOnly", "0");
                        break;

                    default:
                        throw new NotSupportedException();
                }
                
                if (patchBuilderConfiguration.AllowRemoval)
                {
                    UpdatePatchTemplateTablePatchMetadata(database, "AllowRemoval", "1");
                }
                else
                {
                    UpdatePatchTemplateTablePatchMetadata(database, "AllowRemoval", "0");
                }

                UpdatePatchTemplateTablePatchMetadata(database, "Classification", PatchClassficationToString(patchBuilderConfiguration.PatchClasification));

                // The first empty required value stops the build, with a message naming the field
                // to set in the project options.
                if (string.IsNullOrEmpty(patchBuilderConfiguration.DisplayName))
                {
                    LogOutput(LogType.Error, "MSI patch property 'Display name' must contain a value. Set via Project|Options");
                }
                UpdatePatchTemplateTablePatchMetadata(database, "DisplayName", patchBuilderConfiguration.DisplayName);
                UpdatePatchTemplateTablePatchMetadata(database, "Description", patchBuilderConfiguration.DisplayName);
                
                if (string.IsNullOrEmpty(patchBuilderConfiguration.Manufacturer))
                {
                    LogOutput(LogType.Error, "MSI patch property 'Manufacturer' must contain a value. Set via Project|Options");
                }
                UpdatePatchTemplateTablePatchMetadata(database, "ManufacturerName", patchBuilderConfiguration.Manufacturer);

                if (string.IsNullOrEmpty(patchBuilderConfiguration.MoreInfoURL))
                {
                    LogOutput(LogType.Error, "MSI patch property 'More info URL' must contain a value. Set via Project|Options");
                }
                UpdatePatchTemplateTablePatchMetadata(database, "MoreInfoURL", patchBuilderConfiguration.MoreInfoURL);

                if (string.IsNullOrEmpty(patchBuilderConfiguration.ProductName))
                {
                    LogOutput(LogType.Error, "MSI patch property 'Product name' must contain a value. Set via Project|Options");
                }
                UpdatePatchTemplateTablePatchMetadata(database, "TargetProductName", patchBuilderConfiguration.ProductName);

                // The time is taken in UTC and formatted with a 24-hour clock. For example, 14:05
                // UTC on 17 May 2024 is written as "05-17-24 14:05".
                UpdatePatchTemplateTablePatchMetadata(database, "CreationTimeUTC", DateTime.UtcNow.ToString("MM-dd-yy HH:mm"));

                // The upgraded row goes in first, then one target row per PatchFrom setup. The
                // folder is rebuilt as index plus one without a trailing backslash, matching
                // CreatePatchFromImages: the first setup uses PatchFroms\1 and Order 1.
                AddPatchToToPatchConfiguration(database, patchToWorkingDirectory);
                for (int i = 0; i < patchBuilderConfiguration.PatchFromSetups.Count; i++)
                {
                    AddPatchFromToPatchConfiguration(database, patchFromWorkingDirectory + (i + 1), i + 1);
                }

                // Reached only when every step above succeeded.
                database.Commit();
            }
            finally
            {
                LogOutput(LogType.Information, "Closing Direct mode MSI database handle to patch configuration file " + patchConfigurationFileName);
                // Dispose runs in finally, so the handle is closed even when a validation Error
                // ends the build.
                database.Dispose();
            }

            LogOutput(LogType.Information, "Finished the build of the patch configuration file");
        }

        /// <summary>
        /// Runs msimsp on the finished PCP file. -s names the PCP, -p the patch file written to
        /// ptc.dat, -l the log in the working directory, and -f the MsiMsp temporary folder without
        /// its trailing backslash. As with the images, a non-zero exit code dumps the log and then
        /// fails the build.
        /// </summary>
        private void BuildPatch()
        {
            LogOutput(LogType.Information, "Sarting the build of the MSI Minor Upgrade Patch");

            Process buildPatchProcess = new Process();
            buildPatchProcess.StartInfo.Arguments = "-s \"" + patchConfigurationFileName + "\" -p \"" + patchFileName + "\" -l \"" + workingDirectory + "patch.log\" -f \"" + msiMspWorkingDirectory.TrimEnd('\\') +"\"";
            buildPatchProcess.StartInfo.FileName = msiMspFile;
            buildPatchProcess.StartInfo.UseShellExecute = false;
            buildPatchProcess.StartInfo.CreateNoWindow = true;
            buildPatchProcess.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;

            LogOutput(LogType.Information, "Executing MSI command: " + buildPatchProcess.StartInfo.Arguments);
            buildPatchProcess.Start();
            buildPatchProcess.WaitForExit();
            
             
            if(buildPatchProcess.ExitCode == 0)
            {
                LogMSILogFile("Create Patch transform", LogType.Information, workingDirectory + "patch.log");
            }
            else
            {
                LogMSILogFile("Create Patch transform", LogType.Error, workingDirectory + "patch.log");
            }

            LogOutput(LogType.Information, "Finished the build of the MSI Minor Upgrade Patch");
        }

        /// <summary>
        /// Extracts the embedded launcher and runs it to wrap ptc.dat into patch.exe in the working
        /// directory. The launcher gets six quoted arguments: the patch file, product name,
        /// confirmation setting, output exe path, and the registered email and serial code from
        /// PatchBuilderLicence. Its exit code decides what follows.
        /// </summary>
        private void PackagePatchIntoRedistributable()
        {
            LogOutput(LogType.Information, "Packaging the patch into a redistributable");

            PatchBuilderLicence patchBuilderLicence = new PatchBuilderLicence();

            ExtractAndSavePatchLauncher(workingDirectory + "\\PatchLauncher.exe");

            Process packageIntoRedistributableProcess = new Process();
            // The launcher runs with the working directory as its current directory, and its
            // PatchLauncher.log is read from there afterwards.
            packageIntoRedistributableProcess.StartInfo.WorkingDirectory = workingDirectory.TrimEnd('\\');
            
            string productName = patchBuilderConfiguration.ProductName;
            if (string.IsNullOrEmpty(productName))
            {
                productName = "Product Name";
            }
            packageIntoRedistributableProcess.StartInfo.Arguments = "\"" + patchFileName +"\" \"" + productName + "\" \"" + patchBuilderConfiguration.DisplayInstalConfirmation +"\" \"" + workingDirectory + "\\patch.exe\" \"" + patchBuilderLicence.RegisteredEmailAddress + "\" \"" + patchBuilderLicence.SerialCode + "\"";
            packageIntoRedistributableProcess.StartInfo.FileName = patchLauncherFileName;
            packageIntoRedistributableProcess.StartInfo.UseShellExecute = true;
            packageIntoRedistributableProcess.StartInfo.CreateNoWindow = true;

            LogOutput(LogType.Information, "Executing PatchLauncher command: " + packageIntoRedistributableProcess.StartInfo.Arguments);
            packageIntoRedistributableProcess.Start();
            packageIntoRedistributableProcess.WaitForExit();
            // Exit code 0 shows the launcher log as Information, and 1 shows it as Error, which
            // throws after the dump. Codes 42, 43 and 44 turn off OutputMSPFile, so
            // CopyOutputFiles copies only the executable, and add warnings. Code 45 does the same,
            // then reports an Error, which throws. Any other code throws NotSupportedException and
            // is logged as an unhandled exception.
            switch (packageIntoRedistributableProcess.ExitCode)
            {
                case 0:
                    LogMSILogFile("Patch to image", LogType.Information, workingDirectory + "PatchLauncher.log");
                    break;
            
                case 1:
                    LogMSILogFile("Patch to image", LogType.Error, workingDirectory + "PatchLauncher.log");
                    break;
                
                case 42:
                    patchBuilderConfiguration.OutputMSPFile = false;
                    LogMSILogFile("Patch to image", LogType.Information, workingDirectory + "PatchLauncher.log");
                    LogOutput(LogType.Warning, "Built Patch will contain a unlicensed warning prior to running");
                    LogOutput(LogType.Warning, "Visit www.acme.example to purchase a licence");
                    LogOutput(LogType.Warning, "Two (2) more patches can be built with the unlicensed version!");
                    break;
            
                case 43:
                    patchBuilderConfiguration.OutputMSPFile = false;
                    LogMSILogFile("Patch to image", LogType.Information, workingDirectory + "PatchLauncher.log");
                    LogOutput(LogType.Warning, "Built Patch will contain a unlicensed warning prior to running");
                    LogOutput(LogType.Warning, "One (1) more patch can be built with the unlicensed version!");
                    LogOutput(LogType.Warning, "Visit www.acme.example to purchase a licence");

                    break;

                case 44:
                    patchBuilderConfiguration.OutputMSPFile = false;
                    LogMSILogFile("Patch to image", LogType.Information, workingDirectory + "PatchLauncher.log");
                    LogOutput(LogType.Warning, "Built Patch will contain a unlicensed warning prior to running");
                    LogOutput(LogType.Warning, "Visit www.acme.example to purchase a licence");
                    LogOutput(LogType.Warning, "Patches can no longer be built with the unlicensed version!");
                    break;

                case 45:
                    patchBuilderConfiguration.OutputMSPFile = false;
                    LogMSILogFile("Patch to image", LogType.Information, workingDirectory + "PatchLauncher.log");
                    LogOutput(LogType.Warning, "Visit www.acme.example to purchase a licence");
                    LogOutput(LogType.Error, "You must purchase a licence to continue building patches");
                    break;

                default:
                    throw new NotSupportedException();
            }
        
        
            LogOutput(LogType.Information, "Packaged the patch into a redistributable");


        }

        /// <summary>
        /// Creates the output directory if needed and copies results under PatchOutputFileName. For
        /// directory D:\Release and name Update2 it writes D:\Release\Update2.exe and, when
        /// OutputMSPFile is still true, D:\Release\Update2.msp.
        /// </summary>
        private void CopyOutputFiles()
        {
            LogOutput(LogType.Information, "Starting copying output files");
            if (!Directory.Exists(patchBuilderConfiguration.PatchOutputDirectory))
            {
                LogOutput(LogType.Information, "Patch output directory \"" + patchBuilderConfiguration.PatchOutputDirectory + "\" does not exist. Creating...");
                Directory.CreateDirectory(patchBuilderConfiguration.PatchOutputDirectory);
            }

            if (patchBuilderConfiguration.OutputMSPFile)
            {
                LogOutput(LogType.Information, "Copying patch msp to output");
                // Overwrite is allowed, so an output left by an earlier build of the same name is
                // replaced.
                File.Copy(patchFileName, patchBuilderConfiguration.PatchOutputDirectory + "\\" + patchBuilderConfiguration.PatchOutputFileName + ".msp", true);
            }

            LogOutput(LogType.Information, "Copying patch exe to output");
            File.Copy(workingDirectory + "\\Patch.exe", patchBuilderConfiguration.PatchOutputDirectory + "\\" + patchBuilderConfiguration.PatchOutputFileName + ".exe", true);
            LogOutput(LogType.Information, "Finished copying output files");
        }

        /// <summary>
        /// Deletes the whole working tree recursively, but only once
        /// PrepareTemporaryBuildEnvironment has passed its existing-directory checks; Worker_DoWork
        /// calls it from a finally block and ignores any exception it throws.
        /// </summary>
        private void CleanUpTemporaryBuildEnvironment()
        {
            if(Directory.Exists(workingDirectory) && allowCleanUpTemporaryBuildEnvironment)
            {
                Directory.Delete(workingDirectory, true);
            }
        }

        /// <summary>
        /// Writes the embedded Patch.pcp resource to disk byte for byte, and a resource missing
        /// from the assembly throws. An existing file is deleted first because FileMode.CreateNew
        /// throws when the target already exists.
        /// </summary>
        void ExtractAndSavePatchTemplate(string patchTemplateFileName)
        {
            LogOutput(LogType.Information, "Extracting and saving patch configuration template to file " + patchTemplateFileName);
    
            using (Stream patchTemplateStreamRaw = Assembly.GetExecutingAssembly().GetManifestResourceStream("MSIPatchBuilderEngine.Patch.PCP"))
            {
                if(patchTemplateStreamRaw==null)
                {
                    throw new NullReferenceException("The Patch.pcp resource was not found in the assembly");
                }
            
                if(File.Exists(patchTemplateFileName))
                {
                    File.Delete(patchTemplateFileName);
                }

                using (FileStream file = new FileStream(patchTemplateFileName, FileMode.CreateNew))
                {
                    // The buffer is sized from the resource stream's full length, so the template
                    // is read in one call and written in one call.
                    byte[] bytes = new byte[patchTemplateStreamRaw.Length];

                    patchTemplateStreamRaw.Read(bytes, 0, (int)patchTemplateStreamRaw.Length);

                    file.Write(bytes, 0, bytes.Length);

                    file.Close();
                }
            }

            LogOutput(LogType.Information, "Extracted and saved patch configuration template to file " + patchTemplateFileName);
        }
    
        /// <summary>
        /// Same extraction as the template, for the launcher executable that
        /// PackagePatchIntoRedistributable then runs.
        /// </summary>
        void ExtractAndSavePatchLauncher(string patchLauncherFileName)
        {
            LogOutput(LogType.Information, "Extracting and saving patch launcher to file " + patchLauncherFileName);
    
            using (Stream patchLauncherRaw = Assembly.GetExecutingAssembly().GetManifestResourceStream("MSIPatchBuilderEngine.PatchLauncher.exe"))
            {
                if(patchLauncherRaw==null)
                {
                    throw new NullReferenceException("The PatchLauncher.exe resource was not found in the assembly");
                }
            
                if(File.Exists(patchLauncherFileName))
                {
                    File.Delete(patchLauncherFileName);
                }

                using (FileStream file = new FileStream(patchLauncherFileName, FileMode.CreateNew))
                {
                    byte[] bytes = new byte[patchLauncherRaw.Length];

                    patchLauncherRaw.Read(bytes, 0, (int)patchLauncherRaw.Length);

                    file.Write(bytes, 0, bytes.Length);

                    file.Close();
                }
            }

            LogOutput(LogType.Information, "Extracted and saved patch launcher to file " + patchLauncherFileName);
        }

        /// <summary>
        /// Runs the steps in fixed order, each after a cancellation check and after setting
        /// progress, so events raised inside a step report that stage. Three nested blocks set the
        /// order of finishing. The innermost finally removes the working tree first, the catch then
        /// marks Error and reports Build failed, and the outer finally writes the log file last, so
        /// the log includes the failure lines.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                try
                {
                    try
                    {
                        Thread.Sleep(200);
                        // Cancellation is reported through LogOutput with Error, which throws
                        // PatchBuilderSilentException. A cancelled build therefore takes the same
                        // path as a failure: clean-up, Error progress and Build failed.
                        if(buildCancelled)
                        {
                            LogOutput(LogType.Error, "Build cancelled");
                            return;
                        }
                        progress = BuildProgress.PreparingTemporaryBuildEnvironment;
                        PrepareTemporaryBuildEnvironment();

                        if(buildCancelled)
                        {
                            LogOutput(LogType.Error, "Build cancelled");
                            return;
                        }
                        progress = BuildProgress.CreatingPatchFromImage;
                        CreatePatchFromImages();
                        Thread.Sleep(100);

                        if(buildCancelled)
                        {
                            LogOutput(LogType.Error,"Build cancelled");
                            return;
                        }
                        progress = BuildProgress.CreatingPatchToImage;
                        CreatePatchToImage();
                        Thread.Sleep(100);

                        if(buildCancelled)
                        {
                            LogOutput(LogType.Error,"Build cancelled");
                            return;
                        }
                        progress = BuildProgress.BuildingMSIPatchTemplate;
                        BuildingMSIPatchTemplate();

                        if(buildCancelled)
                        {
                            LogOutput(LogType.Error,"Build cancelled");
                            return;
                        }
                        progress = BuildProgress.BuildingPatch;
                        BuildPatch();
                        Thread.Sleep(100);
                        
                        if(buildCancelled)
                        {
                            LogOutput(LogType.Error,"Build cancelled");
                            return;
                        }
                        progress = BuildProgress.PackagingPatchIntoRedistributable;
                        PackagePatchIntoRedistributable();
                        Thread.Sleep(100);

                        if(buildCancelled)
                        {
                            LogOutput(LogType.Error,"Build cancelled");
                            return;
                        }
                        progress = BuildProgress.CopyingOutputFiles;
                        CopyOutputFiles();
                        Thread.Sleep(150);

                        progress = BuildProgress.Complete;
                        LogOutput(LogType.Information, "Build completed successfully");
                    }
                    finally
                    {
                        // Clean-up exceptions are swallowed so they cannot replace the exception
                        // that ended the build.
                        try
                        {
                            CleanUpTemporaryBuildEnvironment();
                        }
                        catch
                        {
                            //ignore
                        }
                    }
                }
                catch(Exception exception)
                {
                    progress = BuildProgress.Error;

                    // A PatchBuilderSilentException means the reason was already reported, so only
                    // other exceptions get the Unhandled system exception line.
                    if(exception.GetType() != typeof(PatchBuilderSilentException))
                    {
                        LogException(exception);
                    }
                    // Called directly rather than through LogOutput, which would throw again for
                    // an Error.
                    OnBuildProgress(LogType.Error, "Build failed");
                }
            }
            finally
            {
                // This runs even when the build fails or is cancelled, so a log file is always
                // attempted. Its path is PatchOutputDirectory + "\" + PatchOutputFileName +
                // "Log.txt". For example, output "C:\Out" and name "Fix1" give
                // "C:\Out\Fix1Log.txt". The output directory is created first, as a build that fails
                // before CopyOutputFiles has not made it.
                Directory.CreateDirectory(patchBuilderConfiguration.PatchOutputDirectory);
                File.WriteAllLines(patchBuilderConfiguration.PatchOutputDirectory + "\\" + patchBuilderConfiguration.PatchOutputFileName + "Log.txt", log);
            }
        }

        /// <summary>
        /// Wraps a single message into a list so both overloads share one path.
        /// </summary>
        void OnBuildProgress(LogType logType, string output)
        {
            List<string> lines = new List<string>(); 
            lines.Add(output);
            OnBuildProgress(logType, lines);
        }

        /// <summary>
        /// Appends each line to the log and posts one event holding all the lines with the current
        /// stage and image counters. Both happen only when something subscribes to
        /// BuildStatusUpdateEvent, so a build with no subscribers leaves the log empty and writes
        /// an empty log file.
        /// </summary>
        void OnBuildProgress(LogType logType, List<string> output)
        {
            if (BuildStatusUpdateEvent != null)
            {
                foreach (string line in output)
                {
                    // Local time on a 24-hour clock, then the eleven-character type label, so
                    // columns line up across lines.
                    log.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + LogTypeToString(logType) + "\t" + line);
                }

                // Post queues the callback and returns at once, so the worker never waits for a
                // handler. The event arguments are built now and so hold the stage and counters at
                // the moment of the message.
                synchronizationContext.Post(new SendOrPostCallback(ThreadSafeOnBuildStatusUpdate), new PatchBuilderEventArgs(progress, logType, output, currentPatchFromImage, totalPatchFromImage));
            }
        }

        /// <summary>
        /// Runs on the captured context and raises the event there with the posted arguments.
        /// </summary>
        void ThreadSafeOnBuildStatusUpdate(Object state)
        {
            BuildStatusUpdateEvent(this, state as PatchBuilderEventArgs);
        }

        /// <summary>
        /// Resets per-build state, captures the caller's context for event delivery and starts the
        /// worker. BackgroundWorker.RunWorkerAsync throws InvalidOperationException while a
        /// previous run is still busy, so a second build must wait for the first to finish.
        /// </summary>
        public void StartBuild(PatchBuilderConfiguration patchBuilderConfiguration)
        {
            log = new List<string>();
            synchronizationContext = SynchronizationContext.Current;
            buildCancelled = false;
            allowCleanUpTemporaryBuildEnvironment = false;
            this.patchBuilderConfiguration = patchBuilderConfiguration;
            worker.RunWorkerAsync(patchBuilderConfiguration);
        }

        /// <summary>
        /// Only sets the flag; the worker notices it before its next step, not during one.
        /// </summary>
        public void CancelBuild()
        {
            buildCancelled = true;
        }

        /// <summary>
        /// Returns the same list the worker appends to, not a copy; each StartBuild swaps in a new
        /// one.
        /// </summary>
        public List<string> Log
        {
            get { return log; }
        }

        /// <summary>
        /// Reflects the last stage the worker assigned, including Error or Complete after the build
        /// ends.
        /// </summary>
        public BuildProgress Progress
        {
            get { return progress; }
        }

        /// <summary>
        /// Reset to zero when CreatePatchFromImages starts, then set to 1 up to the total as each
        /// setup is imaged; it keeps its last value afterwards.
        /// </summary>
        public int CurrentPatchFromImage
        {
            get { return currentPatchFromImage; }
        }

        /// <summary>
        /// Count of PatchFrom setups, set when CreatePatchFromImages starts.
        /// </summary>
        public int TotalPatchFromImage
        {
            get { return totalPatchFromImage; }
        }
    }
}
