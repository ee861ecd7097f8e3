// Stand-in for the patch launcher that PatchBuilder packages each patch with:
// PatchLauncher.exe <patch file> <product name> <confirmation flag> <output exe> <e-mail> <serial>
// It writes PatchLauncher.log into the working directory. No licence is accepted, so it answers as
// the unlicensed product: the user's first three builds write the output exe (the product name,
// the confirmation flag and the patch file's bytes) and exit 42, 43 and 44; every later build
// writes nothing and exits 45. A missing patch file exits 1. The count of builds is kept in the
// file .PatchLauncherTrial in the user's home folder.
using System;
using System.IO;
using System.Text;

static class PatchLauncher
{
    const int TrialBuilds = 3;

    static int Main(string[] args)
    {
        using (StreamWriter log = new StreamWriter("PatchLauncher.log"))
        {
            string patchFile = args[0];
            string outputFile = args[3];
            string countFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".PatchLauncherTrial");

            if (!File.Exists(patchFile))
            {
                log.WriteLine("Patch file " + patchFile + " not found");
                return 1;
            }

            log.WriteLine("No valid licence is registered for '" + args[4] + "'");
            int builds = File.Exists(countFile) ? int.Parse(File.ReadAllText(countFile)) : 0;
            if (builds >= TrialBuilds)
            {
                log.WriteLine("The unlicensed trial's " + TrialBuilds + " builds are used up");
                return 45;
            }

            byte[] header = Encoding.UTF8.GetBytes("Product: " + args[1] + "\r\nConfirmation: " + args[2] + "\r\n\r\n");
            byte[] patch = File.ReadAllBytes(patchFile);
            using (FileStream output = new FileStream(outputFile, FileMode.Create))
            {
                output.Write(header, 0, header.Length);
                output.Write(patch, 0, patch.Length);
            }
            builds++;
            File.WriteAllText(countFile, builds.ToString());
            log.WriteLine("Packaged " + patchFile + " into " + outputFile + " with the unlicensed warning (trial build " + builds + " of " + TrialBuilds + ")");
            return 41 + builds;
        }
    }
}
