/*
 * Checks GetMsiInfo on the two sample setups from Setups. It also checks a text file named
 * setup.msi, which must make GetMsiInfo throw Win32Exception.
 */
using System;
using System.ComponentModel;
using System.IO;
using MSIPatchBuilder;
using Xunit;

namespace MSIPatchBuilder.Tests
{
    public class MsiUtilitiesTests
    {
        [Fact]
        public void GetMsiInfoReadsVersionAndProductCode()
        {
            // Both setups must carry this same product code; only their versions differ.
            Guid productCode = new Guid("{5E0C2F5A-3B1D-4C8E-9A57-2D6B0F1E8C41}");

            MsiInfo older = MsiUtilities.GetMsiInfo(Setups.Version100);
            MsiInfo newer = MsiUtilities.GetMsiInfo(Setups.Version110);

            Assert.Equal(new Version(1, 0, 0), older.Version);
            Assert.Equal(new Version(1, 1, 0), newer.Version);
            Assert.Equal(productCode, older.ProductCode);
            Assert.Equal(productCode, newer.ProductCode);
        }

        [Fact]
        public void GetMsiInfoThrowsOnAFileThatIsNotAnMsi()
        {
            string fileName = Path.Combine(Setups.NewFolder(), "setup.msi");
            // Only the contents are wrong; the .msi extension keeps the test about the file's
            // format, not its name.
            File.WriteAllText(fileName, "not an installer database");

            Assert.Throws<Win32Exception>(() => MsiUtilities.GetMsiInfo(fileName));
        }
    }
}
