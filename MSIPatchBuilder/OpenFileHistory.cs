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

            // Values are named by their place in the list, "0" being the newest.
            for ( int i = 0; i < key.ValueCount || i < 4; i++ )
            {
                string projectName = key.GetValue ( i.ToString () ) as string;
                if ( projectName != null )
                {
                    history.Add ( projectName );
                }
            }
            key.Close ();
        }
        public string[] History
        {
            get
            {
                // Returns a new array, so callers cannot change the stored list.
                return history.ToArray ();
            }
        }
        /// <summary>
        /// Puts the name first, drops an older copy of it, keeps the four newest and stores the list.
        /// </summary>
        public void Add( string projectName )
        {
            history.Remove ( projectName );
            history.Insert ( 0, projectName );
            if ( history.Count > 4 )
            {
                history.RemoveRange ( 4, history.Count - 4 );
            }

            RegistryKey key = Registry.CurrentUser.CreateSubKey ( "MSIPatchBuilder\\ProjectHistory" );
            for ( int i = 0; i < history.Count; i++ )
            {
                key.SetValue ( i.ToString (), history[i] );
            }
            key.Close ();
        }
    }
}
