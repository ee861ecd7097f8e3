/*
 * Fills a PatchBuilderConfiguration from the arguments and from fixed sample values. It then
 * prints each setup's version and product code. Last, it saves the project for MSIPatchBuilder.exe
 * to open.
 */
using System;
using MSIPatchBuilder;

// Makes a project file for MSIPatchBuilder.exe:
// MakeProject.exe <project file> <output directory> <PatchTo .msi> <PatchFrom .msi>...
static class MakeProject
{
    static void Main(string[] args)
    {
        PatchBuilderConfiguration configuration = new PatchBuilderConfiguration();
        configuration.PatchOutputDirectory = args[1];
        configuration.PatchOutputFileName = "ExamplePatch";
        configuration.PatchClasification = PatchClassification.Update;
        configuration.DisplayName = "Example update";
        configuration.Manufacturer = "Example Company";
        configuration.ProductName = "Example Product";
        configuration.MoreInfoURL = "http://localhost/example";
        configuration.PatchToSetup = args[2];
        // Every argument after the PatchTo setup becomes a PatchFrom setup, in order; with only
        // three arguments the list stays empty.
        for (int i = 3; i < args.Length; i++)
        {
            configuration.PatchFromSetups.Add(args[i]);
        }

        // Starting at 2 reports the PatchTo setup as well as each PatchFrom one.
        for (int i = 2; i < args.Length; i++)
        {
            MsiInfo info = MsiUtilities.GetMsiInfo(args[i]);
            Console.WriteLine(args[i] + ": version " + info.Version + ", product code " + info.ProductCode.ToString("B").ToUpper());
        }

        PatchBuilderConfiguration.Save(configuration, args[0]);
        Console.WriteLine("Saved " + args[0]);
    }
}
