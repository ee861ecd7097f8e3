using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using MSIPatchBuilder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MSIPatchBuilder.Tests
{
    /// <summary>
    /// The two versions of the test product, built with wixl from setups/Product.wxs, and projects
    /// and builds that use them.
    /// </summary>
    static class Setups
    {
        public static readonly string Version100 = Make("1.0.0");
        public static readonly string Version110 = Make("1.1.0");

        /// <summary>
        /// Builds work in a folder of the tests' own, so nothing left in the usual one stops them.
        /// </summary>
        static Setups()
        {
            new PatchBuilderSystemConfiguration().WorkingDirectory = NewFolder();
        }

        static string Make(string version)
        {
            string msi = Path.Combine(NewFolder(), "Product-" + version + ".msi");
            Process wixl = Process.Start(new ProcessStartInfo("wixl", "-D Version=" + version + " -o \"" + msi + "\" setups/Product.wxs")
            {
                UseShellExecute = false,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            });
            wixl.WaitForExit();
            Assert.Equal(0, wixl.ExitCode);
            return msi;
        }

        public static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "MSIPatchBuilder.Tests", Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// Gives the processes that a build starts a new home folder, so the patch launcher's trial
        /// count starts afresh.
        /// </summary>
        public static void NewUser()
        {
            Environment.SetEnvironmentVariable("HOME", NewFolder());
        }

        /// <summary>
        /// A project patching two PatchFrom images of version 1.0.0 to version 1.1.0.
        /// </summary>
        public static PatchBuilderConfiguration Project()
        {
            PatchBuilderConfiguration configuration = new PatchBuilderConfiguration();
            configuration.PatchOutputDirectory = NewFolder();
            configuration.PatchOutputFileName = "TestPatch";
            configuration.PatchClasification = PatchClassification.Update;
            configuration.DisplayName = "Test update";
            configuration.Manufacturer = "Example Company";
            configuration.ProductName = "Example Product";
            configuration.MoreInfoURL = "http://localhost/";
            configuration.PatchToSetup = Version110;
            configuration.PatchFromSetups.Add(Version100);
            configuration.PatchFromSetups.Add(Version100);
            return configuration;
        }

        public static string LogFile(PatchBuilderConfiguration configuration)
        {
            return Path.Combine(configuration.PatchOutputDirectory, configuration.PatchOutputFileName + "Log.txt");
        }

        /// <summary>
        /// Runs one build to its end, with the builder's events delivered on its worker thread.
        /// </summary>
        public static void Build(PatchBuilder builder, PatchBuilderConfiguration configuration, bool cancel = false)
        {
            WorkerContext context = new WorkerContext();
            SynchronizationContext.SetSynchronizationContext(context);
            builder.BuildStatusUpdateEvent += delegate { };
            builder.StartBuild(configuration);
            if (cancel)
            {
                builder.CancelBuild();
            }
            Assert.True(context.Completed.WaitOne(TimeSpan.FromMinutes(2)), "the build did not end");
        }

        public static PatchBuilder Build(PatchBuilderConfiguration configuration)
        {
            PatchBuilder builder = new PatchBuilder();
            Build(builder, configuration);
            return builder;
        }

        /// <summary>
        /// Runs posted callbacks at once and tells when the background worker's operation ends.
        /// </summary>
        class WorkerContext : SynchronizationContext
        {
            public readonly ManualResetEvent Completed = new ManualResetEvent(false);

            public override void Post(SendOrPostCallback callback, object state)
            {
                callback(state);
            }

            public override void OperationCompleted()
            {
                Completed.Set();
            }
        }
    }
}
