/*
 * Binds to native licensing and About-window functions and keeps one shared QLM record that they
 * fill in. j_init initialises the record from the executing assembly's path, then checks the
 * returned signature against one computed locally from the key, the version and the current local
 * time. A successful check is cached for the rest of the calendar day. j_manage calls the native
 * manage routine on the same record and clears the cached pass on a non-zero status, and v_about
 * shows the About window from the record's fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Alreto
{
    /// <summary>
    /// Snapshot of the current local time in C struct tm conventions: zero-based month, years since
    /// 1900, and weekday counted from Sunday.
    /// </summary>
    class TMWrapper
    {
        public TMWrapper()
        {
            // DateTime.Now is already local time, so ToLocalTime returns it unchanged.
            DateTime now = DateTime.Now.ToLocalTime( );
            tm_sec = now.Second;
            tm_min = now.Minute;
            tm_hour = now.Hour;
            tm_mday = now.Day;
            tm_wday = (int)now.DayOfWeek;
            // Month 1 becomes 0, matching the zero-based tm_mon.
            tm_mon = now.Month - 1;
            tm_year = now.Year - 1900;
        }
        public int tm_sec;          //seconds after the minute (0,59)
        public int tm_min;          //minutes after the hour (0,59)
        public int tm_hour;         //hours since midnight (0,23)
        public int tm_mday;         //day of the month (1,31)
        public int tm_wday;         //days since Sunday (0,6)
        public int tm_mon;          //months since January (0,11)
        public int tm_year;         //years since 1900 (0,INT_MAX)
    }

    /// <summary>
    /// Every member is static, so s_qlm and the cached check state are shared across the whole
    /// process.
    /// </summary>
    class QLMInterface
    {
        /// <summary>
        /// QLM instance
        /// </summary>
        public static QLM s_qlm;

        /// <summary>
        /// Init of QLM
        /// </summary>
        [DllImport( "QlmLib64.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl )]
        private static extern int j_qlmInit( [MarshalAs( UnmanagedType.LPStr )] String ps_arg0, ref QLM s_qlm );

        /// <summary>
        /// Manage function of QLM
        /// </summary>
        [DllImport( "QlmLib64.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl )]
        private static extern int j_qlmManage( ref QLM s_qlm );

        /// <summary>
        /// About form of QLM
        /// </summary>
        [DllImport( "DrameVan64.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl )]
        private static extern int j_htmabout2(
            [MarshalAs( UnmanagedType.U4 )]UInt32 uj4_flags,
            [MarshalAs( UnmanagedType.LPStr )] String pc_arg0,
            [MarshalAs( UnmanagedType.LPStr )] String pc_appTitle,
            [MarshalAs( UnmanagedType.LPStr )] String pc_appName,
            [MarshalAs( UnmanagedType.LPStr )] String pc_appVersion,
            [MarshalAs( UnmanagedType.LPStr )] String pc_appSlogan,
            [MarshalAs( UnmanagedType.LPStr )] String pc_suiteSlogan,
            [MarshalAs( UnmanagedType.LPStr )] String pc_copyrightAXI,
            [MarshalAs( UnmanagedType.LPStr )] String pc_copyrightDG,
            [MarshalAs( UnmanagedType.LPStr )] String pc_licensee,
            [MarshalAs( UnmanagedType.LPStr )] String pc_licStat,
            [MarshalAs( UnmanagedType.LPStr )] String pc_buildDate,
            [MarshalAs( UnmanagedType.LPStr )] String pc_expDate,
            [MarshalAs( UnmanagedType.LPStr )] String pc_maintExpDate,
            int i_licType );

        /// <summary>
        /// Time and result of the last successful signature check; together they let j_init skip
        /// the native call for the rest of that day.
        /// </summary>
        private static DateTime s_licCheckDate;
        private static bool b_licValid;

        /// <summary>
        /// Initialisation de QLM
        /// </summary>
        public static int j_init()
        {
            Assembly s_assembly = Assembly.GetExecutingAssembly();

            // A cached pass is reused only on the same calendar day; a failed check or a new day
            // falls through to a fresh native initialisation.
            if( b_licValid )
            {
                if( s_licCheckDate.Date == DateTime.Now.Date )
                    return 0;
            }

            // Cleared before the native call, so a failing or mismatched check leaves the licence
            // marked invalid.
            b_licValid = false;

            // The native side fills s_qlm in place through the ref. Status 0 is treated as
            // success, and any other status is returned to the caller unchanged.
            int j_qlmStat = j_qlmInit( s_assembly.Location, ref s_qlm );

            if( j_qlmStat == 0 )
            {
                String sig = str_signature();
                // Exact string comparison with the locally derived signature; on a mismatch the
                // status becomes 1, so callers see a failure even though the native call
                // succeeded.
                if( s_qlm.ac_signature == sig )
                {
                    b_licValid = true;
                    s_licCheckDate = DateTime.Now;
                }
                else
                {
                    j_qlmStat = 1;
                    MessageBox.Show( "License signature mismatch detected. Please restart " + s_qlm.ac_producFull +
                        ".\nIf this this problem persists, please call support at 555-0100 or email license@vendor.example.",
                        "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand );
                }
            }

            return j_qlmStat;
        }

        /// <summary>
        /// Manage QML
        /// </summary>
        public static int j_manage()
        {
            // A non-zero status clears the cached pass, so the next j_init runs the full native
            // check again.
            int j_qlmStat = j_qlmManage( ref s_qlm );

            if( j_qlmStat != 0 )
                b_licValid = false;

            return j_qlmStat;
        }

        /// <summary>
        /// About window
        /// </summary>
        public static void v_about( String slogan, String copyright )
        {
            Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();

            // The folder handed to the About window is the parent of the assembly's directory.
            string UserFolder = System.IO.Path.GetDirectoryName( assembly.Location );
            UserFolder = System.IO.Directory.GetParent( UserFolder ).FullName;

            // The build date shown is the assembly file's last write time.
            DateTime dt = System.IO.File.GetLastWriteTime( assembly.Location );

            // Capitalises the first character of the licence type and appends " license"; for
            // example "rental" becomes "Rental license".
            String licType = char.ToUpper( s_qlm.ac_type[0] ).ToString() + s_qlm.ac_type.Substring( 1 ) + " license";

            j_htmabout2( 1, UserFolder, s_qlm.ac_producFull, s_qlm.ac_product, s_qlm.ac_version,
                slogan, slogan, copyright, copyright, s_qlm.ac_licensee, licType,
                "Build date: " + dt.ToString( "dd MMMM yyyy HH:mm:ss" ),
                s_qlm.ac_expDate, s_qlm.ac_maintExpDate, s_qlm.j_licType );
        }

        /// <summary>
        /// Signature
        /// </summary>
        private static String str_signature()
        {
            // Takes ac_key followed by ac_version and rewrites it character by character, using
            // offsets drawn from the current local time. Up to two positions tied to the hour are
            // dropped.
            TMWrapper tm = new TMWrapper();

            int i, j;

            StringBuilder date = new StringBuilder( s_qlm.ac_key + s_qlm.ac_version );
            // signature starts as a copy of the same text so characters can be overwritten in
            // place; j trails i by the number of skipped positions.
            StringBuilder signature = new StringBuilder( date.ToString() );

            // At second 59 the time is moved on to the next minute, carrying into the hour and the
            // day, so a call at the end of a minute produces the following minute's signature.
            if( tm.tm_sec == 59 )
            {
                tm.tm_sec = 0;
                tm.tm_min += 1;

                if( tm.tm_min == 60 )
                {
                    tm.tm_min = 0;
                    tm.tm_hour += 1;

                    if( tm.tm_hour == 24 )
                    {
                        tm.tm_hour = 0;
                        tm.tm_mday += 1;
                        tm.tm_wday += 1;
                        if( tm.tm_wday == 7 )
                            tm.tm_wday = 0;
                    }
                }
            }

            // tm_year becomes years since 2000; for example 124 becomes 24.
            tm.tm_year -= 100;

            for( i = 0, j = 0; i < date.Length; i++ )
            {
                // Positions equal to the hour, or to the hour minus 12, are left out entirely: at
                // hour 14 indexes 14 and 2 are skipped, and at hour 5 only index 5 is.
                if( i == tm.tm_hour || i == tm.tm_hour - 12 )
                    continue;

                // Order matters: the weekday and day-of-month positions take precedence over the
                // character-range rules below. Those rules are chosen by comparing the source
                // character against digit and letter boundaries.
                if( i == tm.tm_wday )
                    signature[j] = (char) (date[i] + tm.tm_wday);
                else if( i == tm.tm_mday )
                    signature[j] = tm.tm_hour > 12 ? '+' : '-';
                else if( date[i] <= '4' )
                    signature[j] = (char) (date[i] + tm.tm_min + tm.tm_mon);
                else if( date[i] <= '9' )
                    signature[j] = (char) (date[i] + tm.tm_min);
                else if( date[i] <= 'E' )
                    signature[j] = (char) (date[i] + tm.tm_year - tm.tm_hour);
                else if( date[i] <= 'J' )
                    signature[j] = (char) (date[i] + tm.tm_mday);
                else if( date[i] <= 'O' )
                    signature[j] = (char) (date[i] + tm.tm_mday - tm.tm_hour);
                else if( date[i] <= 'T' )
                    signature[j] = (char) (date[i] + tm.tm_hour);
                else if( date[i] <= 'Z' )
                    signature[j] = (char) (date[i] + tm.tm_hour - tm.tm_wday);
                else
                    signature[j] = (char) (date[i] - tm.tm_min);

                // Each result is clamped to the printable ASCII range from '!' to '~'.
                if( signature[j] < '!' ) signature[j] = '!';
                if( signature[j] > '~' ) signature[j] = '~';

                j++;
            }

            // Drops the tail left over from skipped positions; a 20-character source at hour 14
            // yields 18 characters.
            signature.Remove( j, date.Length - j );

            return signature.ToString();
        }
    }
}
