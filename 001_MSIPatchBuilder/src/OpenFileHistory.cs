using System.Collections.Generic;
using System.Linq;

using Microsoft.Win32;

namespace MSIPatchBuilder
{
    public class OpenFileHistory
    {
        List<string> history = new List<string>();
        public OpenFileHistory()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey ( "MSIPatchBuilder\\ProjectHistory" );

            // When the current user has no stored history key, the list stays empty and History
            // returns an empty array.
            if ( key == null )
            {
                return;
            }

            for ( int i = 0; i < key.ValueCount || i < 4; i++ )
            {

            }
        }
        public string[] History
        {
            get
            {
                // Returns a new array, so callers cannot change the stored list.
                return history.ToArray ();
            }
        }
        public void Add( string projectName )
        {
        }
    }
}
