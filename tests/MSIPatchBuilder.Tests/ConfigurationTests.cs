/*
 * Checks that a project survives Save followed by Open, and that Open converts an object of the
 * older PersistentPatchBuilderConfiguration1 layout. It also checks that Open refuses a serialized
 * object of a type its binder does not allow, with a SerializationException. Serialize writes any
 * object graph with BinaryFormatter into a fresh folder, which lets the tests hand Open files in
 * forms other than Save's.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using MSIPatchBuilder;
using Xunit;

namespace MSIPatchBuilder.Tests
{
    public class ConfigurationTests
    {
        /// <summary>
        /// The using block closes the stream before the path is returned, so Open can read the
        /// finished file.
        /// </summary>
        static string Serialize(object graph)
        {
            string fileName = Path.Combine(Setups.NewFolder(), "project");
            using (FileStream stream = File.Create(fileName))
            {
                new BinaryFormatter().Serialize(stream, graph);
            }
            return fileName;
        }

        [Fact]
        public void SaveThenOpenGivesEveryValueBack()
        {
            // The literal expectations below, such as TestPatch and Test update, are what
            // Setups.Project puts in; the next five lines set values that are checked after the
            // round trip.
            PatchBuilderConfiguration saved = Setups.Project();
            saved.PatchFileMode = PatchFileMode.WholeFiles;
            saved.OutputMSPFile = true;
            saved.AllowRemoval = true;
            saved.MSIExecArguments = "/qn";
            saved.DisplayInstalConfirmation = false;
            string fileName = Path.Combine(Setups.NewFolder(), "project");

            PatchBuilderConfiguration.Save(saved, fileName);
            PatchBuilderConfiguration opened = PatchBuilderConfiguration.Open(fileName);

            Assert.Equal(saved.PatchOutputDirectory, opened.PatchOutputDirectory);
            Assert.Equal("TestPatch", opened.PatchOutputFileName);
            Assert.Equal(PatchFileMode.WholeFiles, opened.PatchFileMode);
            Assert.True(opened.OutputMSPFile);
            Assert.True(opened.AllowRemoval);
            Assert.Equal(PatchClassification.Update, opened.PatchClasification);
            Assert.Equal("Example Company", opened.Manufacturer);
            Assert.Equal("Example Product", opened.ProductName);
            Assert.Equal("http://localhost/", opened.MoreInfoURL);
            Assert.Equal("Test update", opened.DisplayName);
            Assert.Equal("/qn", opened.MSIExecArguments);
            Assert.False(opened.DisplayInstalConfirmation);
            // xUnit compares the two lists element by element, so both order and count must match.
            Assert.Equal(saved.PatchFromSetups, opened.PatchFromSetups);
            Assert.Equal(Setups.Version110, opened.PatchToSetup);
        }

        [Fact]
        public void OpenConvertsTheOlderFormat()
        {
            // The older fields map to current properties, as the asserts show: targetProductName
            // becomes ProductName and patchLauncherMSIArguments becomes MSIExecArguments.
            PersistentPatchBuilderConfiguration1 older = new PersistentPatchBuilderConfiguration1();
            older.patchFromSetups.Add("from.msi");
            older.patchToSetup = "to.msi";
            older.patchClasification = PatchClassification.Hotfix;
            older.targetProductName = "Older Product";
            older.patchLauncherMSIArguments = "/passive";
            older.displayName = "Older update";

            PatchBuilderConfiguration opened = PatchBuilderConfiguration.Open(Serialize(older));

            Assert.Equal(new List<string> { "from.msi" }, opened.PatchFromSetups);
            Assert.Equal("to.msi", opened.PatchToSetup);
            Assert.Equal(PatchClassification.Hotfix, opened.PatchClasification);
            Assert.Equal("Older Product", opened.ProductName);
            Assert.Equal("/passive", opened.MSIExecArguments);
            Assert.Equal("Older update", opened.DisplayName);
            // This value is not set on the older object, yet it must be true after Open converts
            // it.
            Assert.True(opened.DisplayInstalConfirmation);
        }

        [Fact]
        public void OpenRefusesATypeOutsideTheBindersList()
        {
            // A List<int> is well-formed BinaryFormatter data, so the asserted message shows that
            // the type check, not a read error, stopped it.
            string fileName = Serialize(new List<int> { 1 });

            SerializationException exception = Assert.Throws<SerializationException>(() => PatchBuilderConfiguration.Open(fileName));
            Assert.Contains("Type not allowed", exception.Message);
        }
    }
}
