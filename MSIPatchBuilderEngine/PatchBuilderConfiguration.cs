/*
 * Holds the settings for building an MSI patch and reads and writes them as binary-serialized
 * files. Save copies every property into a new PersistentPatchBuilderConfiguration2 and serializes
 * it. Open deserializes one through a binder that limits which types may be read, then copies its
 * fields onto a new instance. If the file does not read as PersistentPatchBuilderConfiguration2,
 * Open rewinds and tries PersistentPatchBuilderConfiguration1, mapping it forward with
 * Convert1To2. The field lists in Open, Save and Convert1To2 must stay in step: a property missing
 * from one of them comes back with its default after a save and reload.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

#endregion

namespace MSIPatchBuilder
{
    #region PatchBuilderConfiguration

    /// <summary>
    /// The field initializers are the defaults a new configuration starts with; Open relies on them
    /// by building a fresh instance before copying stored values over it.
    /// </summary>
    public class PatchBuilderConfiguration
    {
        /// <summary>
        /// The default output folder is a "MSI Patch Builder" subfolder of the user's Personal
        /// folder, and the value ends with a backslash.
        /// </summary>
        private string patchOutputDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\MSI Patch Builder\";
        private string patchOutputFileName = @"Patch";
        private PatchFileMode patchFileMode = PatchFileMode.FileDeltas;
        private bool outputMSPFile = false;
        private bool allowRemoval = false;
        private PatchClassification patchClasification = PatchClassification.Minor;
        private String manufacturer = "";
        private String productName = "";
        private String moreInfoUrl = "";
        private String displayName = "";
        private String msiExecArguments = "/QB";
        private bool displayPatchInstalConfirmation = true;
        /// <summary>
        /// Created once and never replaced, because PatchFromSetups has no setter; Open, Save and
        /// Convert1To2 all fill or copy it with AddRange.
        /// </summary>
        private List<String> patchFromSetups = new List<string>();
        private String patchToSetup = "";

        public PatchBuilderConfiguration()
        { }

        #region Public Methods

        /// <summary>
        /// The stream is created before the try, so if the file cannot be opened the FileStream
        /// exception reaches the caller directly and there is nothing to close.
        /// </summary>
        public static PatchBuilderConfiguration Open(String fileName)
        {
            IFormatter formatter = new BinaryFormatter();
            // The binder is attached once, before both read attempts, so the same type
            // restrictions apply to the current format and to the fallback.
            formatter.Binder = new ConfigurationSerializationBinder();
            PersistentPatchBuilderConfiguration2 persistentPatchBuilderConfiguration = null;
            Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            try
            {
                // If the file holds some other root type, the cast throws InvalidCastException,
                // which is caught below like a deserialization error and also leads to the
                // fallback.
                persistentPatchBuilderConfiguration = (PersistentPatchBuilderConfiguration2)formatter.Deserialize(stream);
            }
            catch (Exception ex)
            {
                try
                {
                    //for compatibility with files saved in the previous format
                    stream.Position = 0;
                    // Position must go back to 0 because the failed attempt has already consumed
                    // part of the stream; without the rewind the second read would start mid-data.
                    PersistentPatchBuilderConfiguration1 persistentPatchBuilderConfiguration1 = (PersistentPatchBuilderConfiguration1)formatter.Deserialize(stream);
                    persistentPatchBuilderConfiguration = Convert1To2(persistentPatchBuilderConfiguration1);
                }
                catch
                {
                    // If the older format also fails, the exception from the first attempt is
                    // raised, so callers see the error for the current format rather than for the
                    // fallback.
                    throw ex;
                }
            }
            finally
            {
                stream.Close();
            }

            // A fresh instance supplies an empty PatchFromSetups list, so the AddRange below
            // yields exactly the stored entries and no defaults mixed in.
            PatchBuilderConfiguration patchBuilderConfiguration = new PatchBuilderConfiguration();

            //copy the restored values
            patchBuilderConfiguration.PatchOutputDirectory = persistentPatchBuilderConfiguration.patchOutputDirectory;
            patchBuilderConfiguration.PatchOutputFileName = persistentPatchBuilderConfiguration.patchOutputFileName;
            patchBuilderConfiguration.PatchFileMode = persistentPatchBuilderConfiguration.patchFileMode;
            patchBuilderConfiguration.OutputMSPFile = persistentPatchBuilderConfiguration.outputMSPFile;
            patchBuilderConfiguration.AllowRemoval = persistentPatchBuilderConfiguration.allowRemoval;
            patchBuilderConfiguration.PatchClasification = persistentPatchBuilderConfiguration.patchClasification;
            patchBuilderConfiguration.Manufacturer = persistentPatchBuilderConfiguration.manufacturer;
            patchBuilderConfiguration.ProductName = persistentPatchBuilderConfiguration.productName;
            patchBuilderConfiguration.MoreInfoURL = persistentPatchBuilderConfiguration.moreInfoUrl;
            patchBuilderConfiguration.DisplayName = persistentPatchBuilderConfiguration.displayName;
            patchBuilderConfiguration.MSIExecArguments = persistentPatchBuilderConfiguration.msiExecArguments;
            patchBuilderConfiguration.DisplayInstalConfirmation = persistentPatchBuilderConfiguration.displayInstalConfirmation;
            // PatchFromSetups is read-only, so the stored entries are appended to the existing
            // list instead of being assigned.
            patchBuilderConfiguration.PatchFromSetups.AddRange(persistentPatchBuilderConfiguration.patchFromSetups);
            patchBuilderConfiguration.PatchToSetup = persistentPatchBuilderConfiguration.patchToSetup;

            return patchBuilderConfiguration;
        }

        /// <summary>
        /// All properties are copied before the FileStream is opened, so a failure while building
        /// the persistent object leaves any existing file untouched; FileMode.Create truncates it
        /// only afterwards.
        /// </summary>
        public static void Save(PatchBuilderConfiguration configuration, String fileName)
        {
            PersistentPatchBuilderConfiguration2 persistentPatchBuilderConfiguration = new PersistentPatchBuilderConfiguration2();
            persistentPatchBuilderConfiguration.patchOutputDirectory = configuration.PatchOutputDirectory;
            persistentPatchBuilderConfiguration.patchOutputFileName = configuration.PatchOutputFileName;
            persistentPatchBuilderConfiguration.patchFileMode = configuration.PatchFileMode;
            persistentPatchBuilderConfiguration.outputMSPFile = configuration.OutputMSPFile;
            persistentPatchBuilderConfiguration.allowRemoval = configuration.AllowRemoval;
            persistentPatchBuilderConfiguration.patchClasification = configuration.PatchClasification;
            persistentPatchBuilderConfiguration.manufacturer = configuration.Manufacturer;
            persistentPatchBuilderConfiguration.productName = configuration.ProductName;
            persistentPatchBuilderConfiguration.moreInfoUrl = configuration.MoreInfoURL;
            persistentPatchBuilderConfiguration.displayName = configuration.DisplayName;
            persistentPatchBuilderConfiguration.msiExecArguments = configuration.MSIExecArguments;
            persistentPatchBuilderConfiguration.displayInstalConfirmation = configuration.DisplayInstalConfirmation;
            persistentPatchBuilderConfiguration.patchFromSetups.AddRange(configuration.PatchFromSetups);
            persistentPatchBuilderConfiguration.patchToSetup = configuration.PatchToSetup;

            IFormatter formatter = new BinaryFormatter();
            Stream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None);
            try
            {
                formatter.Serialize(stream, persistentPatchBuilderConfiguration);
            }
            finally
            {
                // Closing in finally releases the file even if serialization throws; the file may
                // then be left partly written.
                stream.Close();
            }
        }

        #endregion

        #region Safe deserialization

        /// <summary>
        /// restricts the types that may be read from a configuration file
        /// </summary>
        private sealed class ConfigurationSerializationBinder : SerializationBinder
        {
            /// <summary>
            /// The formatter calls this for each type named in the stream. Returning null leaves it
            /// to resolve the type in its usual way, which here means the type is allowed. Throwing
            /// aborts the whole read. Allowed are any type from this assembly and, from mscorlib,
            /// only String and List&lt;String&gt;.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                string ownAssemblyName = typeof(PatchBuilderConfiguration).Assembly.GetName().Name;
                // Only the simple name is compared, so version, culture and key token are ignored;
                // for example, "mscorlib, Version=..., Culture=neutral, PublicKeyToken=..." gives
                // "mscorlib".
                string requestedAssemblyName = new AssemblyName(assemblyName).Name;

                if (requestedAssemblyName == ownAssemblyName)
                    return null;

                // For example, a stored List<String> has a typeName starting
                // "System.Collections.Generic.List`1[[System.String," and passes, while a
                // List<Int32> starts "...List`1[[System.Int32," and falls through to the throw.
                // Ordinal comparison keeps the prefix match exact and independent of culture.
                if (requestedAssemblyName == "mscorlib" &&
                    (typeName == "System.String" ||
                     typeName.StartsWith("System.Collections.Generic.List`1[[System.String,", StringComparison.Ordinal)))
                    return null;

                // Every other type, including all other mscorlib types, is refused; in Open a
                // refusal during the first attempt sends control to the older-format attempt.
                throw new SerializationException("Type not allowed in configuration file: " + typeName);
            }
        }

        #endregion

        #region Update from previous serializable

        /// <summary>
        /// convert PersistentPatchBuilderConfiguration1 to PersistentPatchBuilderConfiguration2
        /// </summary>
        private static PersistentPatchBuilderConfiguration2 Convert1To2(PersistentPatchBuilderConfiguration1 persistentPatchBuilderConfiguration1)
        {
            // A field-by-field copy in which two fields map under different names:
            // patchLauncherMSIArguments becomes msiExecArguments and targetProductName becomes
            // productName.
            PersistentPatchBuilderConfiguration2 persistentPatchBuilderConfiguration2 = new PersistentPatchBuilderConfiguration2();

            persistentPatchBuilderConfiguration2.allowRemoval = persistentPatchBuilderConfiguration1.allowRemoval;
            // Set to true rather than copied, which matches the default of
            // displayPatchInstalConfirmation, so a converted file gets the same setting as a new
            // configuration.
            persistentPatchBuilderConfiguration2.displayInstalConfirmation = true;
            persistentPatchBuilderConfiguration2.displayName = persistentPatchBuilderConfiguration1.displayName;
            persistentPatchBuilderConfiguration2.manufacturer = persistentPatchBuilderConfiguration1.manufacturer;
            persistentPatchBuilderConfiguration2.moreInfoUrl = persistentPatchBuilderConfiguration1.moreInfoUrl;
            persistentPatchBuilderConfiguration2.msiExecArguments = persistentPatchBuilderConfiguration1.patchLauncherMSIArguments;
            persistentPatchBuilderConfiguration2.outputMSPFile = persistentPatchBuilderConfiguration1.outputMSPFile;
            persistentPatchBuilderConfiguration2.patchClasification = persistentPatchBuilderConfiguration1.patchClasification;
            persistentPatchBuilderConfiguration2.patchFileMode = persistentPatchBuilderConfiguration1.patchFileMode;
            persistentPatchBuilderConfiguration2.patchFromSetups.AddRange(persistentPatchBuilderConfiguration1.patchFromSetups);
            persistentPatchBuilderConfiguration2.patchOutputDirectory = persistentPatchBuilderConfiguration1.patchOutputDirectory;
            persistentPatchBuilderConfiguration2.patchOutputFileName = persistentPatchBuilderConfiguration1.patchOutputFileName;
            persistentPatchBuilderConfiguration2.patchToSetup = persistentPatchBuilderConfiguration1.patchToSetup;
            persistentPatchBuilderConfiguration2.productName = persistentPatchBuilderConfiguration1.targetProductName;
            return persistentPatchBuilderConfiguration2;
        }

        #endregion

        #region Properties
        public string PatchOutputDirectory
        {
            get { return patchOutputDirectory; }
            set { patchOutputDirectory = value; }
        }

        public string PatchOutputFileName
        {
            get { return patchOutputFileName; }
            set { patchOutputFileName = value; }
        }

        public bool OutputMSPFile
        {
            get { return outputMSPFile; }
            set { outputMSPFile = value; }
        }


        public PatchFileMode PatchFileMode
        {
            get { return patchFileMode; }
            set { patchFileMode = value; }
        }


        public bool AllowRemoval
        {
            get { return allowRemoval; }
            set { allowRemoval = value; }
        }

        public PatchClassification PatchClasification
        {
            get { return patchClasification; }
            set { patchClasification = value; }
        }

        public String Manufacturer
        {
            get { return manufacturer; }
            set { manufacturer = value; }
        }

        public String ProductName
        {
            get { return productName; }
            set { productName = value; }
        }

        public String MoreInfoURL
        {
            get { return moreInfoUrl; }
            set { moreInfoUrl = value; }
        }

        public String DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        public String MSIExecArguments
        {
            get { return msiExecArguments; }
            set { msiExecArguments = value; }
        }

        /// <summary>
        /// Backed by displayPatchInstalConfirmation and persisted as displayInstalConfirmation, so
        /// the three names must be kept matched by hand in Open and Save.
        /// </summary>
        public bool DisplayInstalConfirmation
        {
            get { return displayPatchInstalConfirmation; }
            set { displayPatchInstalConfirmation = value; }
        }

        /// <summary>
        /// Returns the live list itself, so callers change its contents in place; changes made
        /// after Save do not affect the file already written.
        /// </summary>
        public List<String> PatchFromSetups
        {
            get { return patchFromSetups; }
        }

        public String PatchToSetup
        {
            get { return patchToSetup; }
            set { patchToSetup = value; }
        }

        #endregion
    }

    #endregion

}
