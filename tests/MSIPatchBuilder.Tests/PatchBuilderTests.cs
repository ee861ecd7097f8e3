/*
 * Runs whole builds through Setups.Build and checks the final Progress, the log and the packaged
 * exe. The cases cover a normal build, builds that fail at a stage, a cancelled build, a leftover
 * working directory, the end of the three trial builds, and one PatchBuilder used for two builds.
 * Tests that count trial builds call Setups.NewUser first. The last test calls PatchWiz directly
 * on a template that msibuild has filled.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MSIPatchBuilder;
using Xunit;

namespace MSIPatchBuilder.Tests
{
    public class PatchBuilderTests
    {
        /// <summary>
        /// This is the folder a build works in, under the system working directory; a finished
        /// build must leave it removed.
        /// </summary>
        static string WorkingDirectory
        {
            get { return Path.Combine(new PatchBuilderSystemConfiguration().WorkingDirectory, "MSIPatchBuilder"); }
        }

        [Fact]
        public void BuildReachesCompleteWithTheExeAndTheLog()
        {
            Setups.NewUser();
            PatchBuilderConfiguration configuration = Setups.Project();
            // Both values hold an apostrophe, so the build is checked with a quote character
            // inside project text.
            configuration.DisplayName = "Owner's update";
            configuration.Manufacturer = "O'Neil Software";

            PatchBuilder builder = Setups.Build(configuration);

            Assert.Equal(PatchBuilder.BuildProgress.Complete, builder.Progress);
            // The build must report two PatchFrom images, and the packaged patch must also name
            // target2.
            Assert.Equal(2, builder.TotalPatchFromImage);
            string patch = File.ReadAllText(Path.Combine(configuration.PatchOutputDirectory, "TestPatch.exe"));
            // The launcher writes a Product header before the patch bytes, so the exe can be read
            // as text here.
            Assert.Contains("Product: Example Product", patch);
            Assert.Contains("target2", patch);
            // After the first trial build for a fresh user, the log must say that two more remain.
            Assert.Contains("Two (2) more patches can be built with the unlicensed version!", File.ReadAllText(Setups.LogFile(configuration)));
            Assert.False(Directory.Exists(WorkingDirectory));
        }

        /// <summary>
        /// Each case pairs the message expected on the Error line with the change that causes it: a
        /// PatchFrom setup that does not exist, or an empty display name.
        /// </summary>
        public static TheoryData<string, Action<PatchBuilderConfiguration>> FailingStages = new TheoryData<string, Action<PatchBuilderConfiguration>>
        {
            { "Unhandled system exception: PatchFrom setup /missing.msi file not found", c => c.PatchFromSetups.Add("/missing.msi") },
            { "MSI patch property 'Display name' must contain a value. Set via Project|Options", c => c.DisplayName = "" },
        };

        [Theory]
        [MemberData(nameof(FailingStages))]
        public void FailingStageEndsInErrorWithItsMessage(string message, Action<PatchBuilderConfiguration> change)
        {
            PatchBuilderConfiguration configuration = Setups.Project();
            change(configuration);

            PatchBuilder builder = Setups.Build(configuration);

            Assert.Equal(PatchBuilder.BuildProgress.Error, builder.Progress);
            string[] log = File.ReadAllLines(Setups.LogFile(configuration));
            // Log lines are tab-separated with a padded type column, so the match includes the
            // tabs and the spaces after Error.
            Assert.Contains(log, line => line.EndsWith("\tError      \t" + message));
            // Whichever stage fails, the last line must be the Build failed entry.
            Assert.EndsWith("\tBuild failed", log[log.Length - 1]);
        }

        [Fact]
        public void BuildCancelledAtOnceEndsInError()
        {
            PatchBuilderConfiguration configuration = Setups.Project();
            PatchBuilder builder = new PatchBuilder();

            // With true the build is cancelled at once, so the log holds only the cancel entry and
            // the failure entry.
            Setups.Build(builder, configuration, true);

            Assert.Equal(PatchBuilder.BuildProgress.Error, builder.Progress);
            // Field 2 of each tab-separated line is the message text, so this compares the whole
            // log in order.
            Assert.Equal(new[] { "Build cancelled", "Build failed" }, builder.Log.Select(line => line.Split('\t')[2]));
        }

        [Fact]
        public void NonEmptyWorkingDirectoryIsDeletedOnlyWhenTheOptionAllows()
        {
            Setups.NewUser();
            PatchBuilderSystemConfiguration system = new PatchBuilderSystemConfiguration();
            // A file left in the working directory makes it non-empty before any build starts.
            string leftOver = Path.Combine(Directory.CreateDirectory(WorkingDirectory).FullName, "left over");
            File.WriteAllText(leftOver, "");
            try
            {
                system.DeleteWorkingDirectory = false;
                PatchBuilder kept = Setups.Build(Setups.Project());
                system.DeleteWorkingDirectory = true;
                PatchBuilder deleted = Setups.Build(Setups.Project());

                Assert.Equal(PatchBuilder.BuildProgress.Error, kept.Progress);
                // Index 1 is the second log entry, so the directory check must come right after
                // the build starts.
                Assert.Contains("contains directories or files. Enable Delete working directory", kept.Log[1]);
                Assert.Equal(PatchBuilder.BuildProgress.Complete, deleted.Progress);
                // With the option on, the leftover file is deleted and only a warning is logged;
                // the build then completes.
                Assert.Contains("Warning    \tTemporary build directory", deleted.Log[1]);
                Assert.False(File.Exists(leftOver));

                Directory.CreateDirectory(WorkingDirectory);
                File.WriteAllText(leftOver, "");
                system.DeleteWorkingDirectory = false;
                // The same builder runs again with the option off, to show that the earlier delete
                // does not carry over.
                Setups.Build(deleted, Setups.Project());

                Assert.Equal(PatchBuilder.BuildProgress.Error, deleted.Progress);
                Assert.True(File.Exists(leftOver));
            }
            finally
            {
                // Restores the option and removes the file even when an assert fails, so later
                // tests start without them.
                system.DeleteWorkingDirectory = false;
                File.Delete(leftOver);
            }
        }

        [Fact]
        public void BuildAfterTheTrialsThreeBuildsAsksForALicence()
        {
            Setups.NewUser();
            // These three builds use up the trial count that the launcher keeps.
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(PatchBuilder.BuildProgress.Complete, Setups.Build(Setups.Project()).Progress);
            }
            PatchBuilderConfiguration configuration = Setups.Project();

            PatchBuilder builder = Setups.Build(configuration);

            Assert.Equal(PatchBuilder.BuildProgress.Error, builder.Progress);
            // The fourth build meets the launcher's limit, where no exe is written, so the build
            // must fail with this message.
            Assert.Contains(builder.Log, line => line.EndsWith("\tYou must purchase a licence to continue building patches"));
            Assert.False(File.Exists(Path.Combine(configuration.PatchOutputDirectory, "TestPatch.exe")));
        }

        [Fact]
        public void BuildingTwiceRunsEachBuildOnce()
        {
            Setups.NewUser();
            PatchBuilder builder = new PatchBuilder();
            Setups.Build(builder, Setups.Project());

            Setups.Build(builder, Setups.Project());

            // Exactly one start line and one completion line must be left in Log after two builds
            // on one builder.
            Assert.Single(builder.Log, line => line.Contains("\tSarting the prepation of the temporary build environment"));
            Assert.Single(builder.Log, line => line.EndsWith("\tBuild completed successfully"));
        }

        [Fact]
        public void PatchWizWritesThePatchOfAFilledTemplate()
        {
            string folder = Setups.NewFolder();
            string template = Path.Combine(folder, "Patch.pcp");
            // The PCP template embedded in the engine assembly is copied out so msibuild can fill
            // its tables.
            using (Stream resource = typeof(PatchBuilder).Assembly.GetManifestResourceStream("MSIPatchBuilderEngine.Patch.PCP"))
            using (FileStream file = File.Create(template))
            {
                resource.CopyTo(file);
            }
            // Each .idt file has a row of column names, a row of column types and a row naming the
            // table, followed by its data rows.
            File.WriteAllText(Path.Combine(folder, "UpgradedImages.idt"), "Upgraded\tMsiPath\tPatchMsiPath\tSymbolPaths\tFamily\ns13\ts255\tS255\tS255\ts8\nUpgradedImages\tUpgraded\n"
                + "upgrade\t" + Setups.Version110 + "\t\t\tfam1\n");
            // Both targets point at the 1.0.0 setup and share the one upgraded image, with Order
            // values 1 and 2.
            File.WriteAllText(Path.Combine(folder, "TargetImages.idt"), "Target\tMsiPath\tSymbolPaths\tUpgraded\tOrder\tProductValidateFlags\tIgnoreMissingSrcFiles\ns13\ts255\tS255\ts13\ti2\tS16\ti2\nTargetImages\tTarget\n"
                + "target1\t" + Setups.Version100 + "\t\tupgrade\t1\t\t0\ntarget2\t" + Setups.Version100 + "\t\tupgrade\t2\t\t0\n");
            // msibuild imports both tables into the template; waiting for it to exit ensures
            // PatchWiz reads the filled template.
            Process msibuild = Process.Start(new ProcessStartInfo("msibuild", "Patch.pcp -i UpgradedImages.idt -i TargetImages.idt") { UseShellExecute = false, WorkingDirectory = folder });
            msibuild.WaitForExit();
            string patch = Path.Combine(folder, "patch.msp");

            // The template's own folder is passed as the temporary folder, and no status window is
            // given.
            int result = PatchWiz.UiCreatePatchPackageW(template, patch, Path.Combine(folder, "patch.log"), IntPtr.Zero, folder, 0);

            Assert.Equal(0, result);
            string[] lines = File.ReadAllLines(patch);
            Assert.Equal(new[] { "Target target1 " + Setups.Version100, "Upgraded upgrade " + Setups.Version110 }, lines.Skip(1).Take(2));
            Assert.Equal(5, lines.Length);
        }
    }
}
