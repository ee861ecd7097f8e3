/*
 * Reads a package's ProductVersion and ProductCode from its Property table and returns them in a
 * read-only MsiInfo. The database is opened read-only, and each property is queried through its
 * own view. The database, both views and both records are released by using blocks.
 */
using System;
using System.Text;

namespace MSIPatchBuilder
{
    public class MsiInfo
    {
        private Version version;
        private Guid productCode;

        public MsiInfo(Version Version, Guid ProductCode)
        {
            this.version = Version;
            this.productCode = ProductCode;
        }

        public Version Version
        {
            get { return version; }
        }
        public Guid ProductCode
        {
            get { return productCode; }
        }
    }

    public static class MsiUtilities
    {
        /// <summary>
        /// Gets some basic info from an MSI file.
        /// </summary>
        public static MsiInfo GetMsiInfo(string FileName)
        {
            using (Database TargetDatabase = new Database(FileName, Database.OpenMode.ReadOnly))
            {
                Version msiVersion;
                using (View view = TargetDatabase.OpenView("SELECT `Value` FROM `Property` WHERE `Property` = 'ProductVersion'"))
                {
                    view.Execute();

                    using (Record record = view.Fetch())
                    {
                        msiVersion = new Version(record.GetString(1));
                    }
                }

                Guid productCode;
                using (View view = TargetDatabase.OpenView("SELECT `Value` FROM `Property` WHERE `Property` = 'ProductCode'"))
                {
                    view.Execute();

                    using (Record record = view.Fetch())
                    {
                        // The value must be a format the Guid constructor accepts, such as the
                        // braced 32-hex-digit form, or it throws.
                        productCode = new Guid(record.GetString(1));
                    }
                }

                return new MsiInfo(msiVersion, productCode);
            }
        }
    }
}
