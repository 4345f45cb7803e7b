/*
 * Resolves named system folders to paths and converts between two folder enumerations and their
 * text names. Get resolves SpecialDir values. SpecialDirEx adds Install and Custom and is used for
 * brace-wrapped tokens such as "{Temp}", which GetName produces and GetSpecial parses back. The
 * name arrays are indexed by enum number, so their order must track the enum declarations.
 */
using System;
using System.Collections.Generic;

namespace Braverel.SysUtils
{
  public static class SpecialDirectory {

    /// <summary>
    /// Maps an extended value to the plain enum. Values below 8 keep their number, values 9 to 25
    /// shift down by one to close the gap left by Install at 8. Example: 9 (Internet Cache) becomes
    /// 8.
    /// </summary>
    public static SpecialDir SpecialDirExToSpecialDir( SpecialDirEx special_ ) {

                int i = (int)special_;

                // 8 (Install) and anything from 26 up (Custom and beyond) fall through to the
                // exception.
                if( i < 8 ) {

                        return (SpecialDir)i;

                }
                else if( ( i > 8 ) && ( i < 26 ) ) {

                            return (SpecialDir)( i - 1 );

                }

            throw new Exception("Invalid SpecialDirEx type conversion");

        }

    /// <summary>
    /// Each case forwards to Environment.GetFolderPath except two. Temp uses Path.GetTempPath, and
    /// Windows reads the SystemRoot environment variable, giving null when that variable is unset.
    /// MyDocuments and Personal both map to the Personal folder. The default branch serves
    /// Templates and also any unlisted value, returning the Templates folder.
    /// </summary>
    public static string Get( SpecialDir specialDirectory_ ) {

      switch ( specialDirectory_ ) {

        case SpecialDir.ApplicationData:
          return ( Environment.GetFolderPath(
            Environment.SpecialFolder.ApplicationData ) );

        case SpecialDir.CommonApplicationData:
          return ( Environment.GetFolderPath(
            Environment.SpecialFolder.CommonApplicationData ) );

        case SpecialDir.CommonProgramFiles:
          return ( Environment.GetFolderPath(
            Environment.SpecialFolder.CommonProgramFiles ) );

        case SpecialDir.Cookies:
          return ( Environment.GetFolderPath(
            Environment.SpecialFolder.Cookies ) );

        case SpecialDir.Desktop:
          return ( Environment.GetFolderPath(
            Environment.SpecialFolder.Desktop ) );

        case SpecialDir.DesktopDirectory:
          return ( Environment.GetFolderPath(
            Environment.SpecialFolder.DesktopDirectory ) );

        case SpecialDir.Favorites:
          return ( Environment.GetFolderPath(
            Environment.SpecialFolder.Favorites ) );

        case SpecialDir.History:
          return ( Environment.GetFolderPath(
            Environment.SpecialFolder.History ) );

        case SpecialDir.InternetCache:
          return ( Environment.GetFolderPath(
            Environment.SpecialFolder.InternetCache ) );

        case SpecialDir.LocalApplicationData:
          return ( Environment.GetFolderPath(
            Environment.SpecialFolder.LocalApplicationData ) );

        case SpecialDir.MyComputer:
          return ( Environment.GetFolderPath(
            Environment.SpecialFolder.MyComputer ) );

        case SpecialDir.MyDocuments:
          return ( Environment.GetFolderPath(
            Environment.SpecialFolder.Personal ) );

        case SpecialDir.MyMusic:
          return ( Environment.GetFolderPath(
            Environment.SpecialFolder.MyMusic ) );

        case SpecialDir.MyPictures:
          return ( Environment.GetFolderPath(
            Environment.SpecialFolder.MyPictures ) );

        case SpecialDir.Personal:
          return ( Environment.GetFolderPath(
            Environment.SpecialFolder.Personal ) );

        case SpecialDir.ProgramFiles:
          return ( Environment.GetFolderPath(
            Environment.SpecialFolder.ProgramFiles ) );

        case SpecialDir.Programs:
          return ( Environment.GetFolderPath(
            Environment.SpecialFolder.Programs ) );

        case SpecialDir.Recent:
          return ( Environment.GetFolderPath(
            Environment.SpecialFolder.Recent ) );

        case SpecialDir.SendTo:
          return ( Environment.GetFolderPath(
            Environment.SpecialFolder.SendTo ) );

        case SpecialDir.StartMenu:
          return ( Environment.GetFolderPath(
            Environment.SpecialFolder.StartMenu ) );

        case SpecialDir.Startup:
          return ( Environment.GetFolderPath(
            Environment.SpecialFolder.Startup ) );

        case SpecialDir.System:
          return ( Environment.GetFolderPath(
            Environment.SpecialFolder.System ) );

        case SpecialDir.Temp:
          return ( System.IO.Path.GetTempPath() );

        case SpecialDir.Windows:
          return ( Environment.GetEnvironmentVariable( "SystemRoot" ) );

        default:
          return ( Environment.GetFolderPath(
            Environment.SpecialFolder.Templates ) );

      }

    }

    /// <summary>
    /// Same lookup as Get, with the result passed through DirFuncs.IncludeTrailingBackslash;
    /// AppDataDirectory builds its paths from this.
    /// </summary>
    public static string GetWithTrailingBackslash( SpecialDir specialDirectory_ ) {

      return ( DirFuncs.IncludeTrailingBackslash(
        Get( specialDirectory_ ) ) );

    }

    /// <summary>
    /// Folder holding the program's entry assembly, with no trailing backslash.
    /// </summary>
    public static string Get() {

      return ( System.IO.Path.GetDirectoryName(
        System.Reflection.Assembly.GetEntryAssembly().Location ) );

    }

    /// <summary>
    /// Entry-assembly folder passed through DirFuncs.IncludeTrailingBackslash.
    /// </summary>
    public static string GetWithTrailingBackslash() {

      return ( DirFuncs.IncludeTrailingBackslash( Get() ) );

    }

    /// <summary>
    /// Takes the text between the first '{' and the next '}' and looks it up among the token names
    /// with a case-sensitive comparison. For example, "x{Temp}y" yields "Temp", found at index 23,
    /// so the SpecialDirEx value 23 is returned. A missing '{' or '}', an empty pair, and an
    /// unknown or differently cased name all return SpecialDirEx.Null.
    /// </summary>
    public static SpecialDirEx GetSpecial( string token_ ) {

      string[] tokenNames = {

        "Application Data",
        "Common Application Data",
        "Common Program Files",
        "Cookies",
        "Desktop",
        "Desktop Directory",
        "Favorites",
        "History",
        "Install",
        "Internet Cache",
        "Local Application Data",
        "My Computer",
        "My Documents",
        "My Music",
        "My Pictures",
        "Personal",
        "Program Files",
        "Programs",
        "Recent",
        "Send To",
        "Start Menu",
        "Startup",
        "System",
        "Temp",
        "Templates",
        "Windows",
        "Custom"
      };

      // Only the first '{' counts; the search for '}' runs on the text after it.
      int delimiterStart = token_.IndexOf( '{' );

      if ( delimiterStart > -1 ) {

        token_ = token_.Substring( delimiterStart + 1 );
        int delimiterEnd = token_.IndexOf( '}' );

        if ( delimiterEnd > -1 ) {

          token_ = token_.Substring( 0, delimiterEnd );

        }
        else {

          token_ = string.Empty;

        }

      }
      else {

        token_ = string.Empty;

      }

      if ( token_.Length > 0 ) {

        // Walks the SpecialDirEx values from ApplicationData to Custom, using each value's number
        // as the array index.
        for ( SpecialDirEx specialDir = SpecialDirEx.ApplicationData; specialDir <= SpecialDirEx.Custom; specialDir++ ) {

          if ( ( tokenNames[ (int)specialDir ] ).Equals( token_ ) ) {
            return specialDir;

          }

        }

      }

      return ( SpecialDirEx.Null );

    }

    /// <summary>
    /// Plain display name for a SpecialDir. This list has no Install entry, matching the shift made
    /// by SpecialDirExToSpecialDir, so index 8 gives "Internet Cache".
    /// </summary>
    public static string GetName( SpecialDir specialDir_ ) {

      string[] names = {

        "Application Data",
        "Common Application Data",
        "Common Program Files",
        "Cookies",
        "Desktop",
        "Desktop Directory",
        "Favorites",
        "History",
        "Internet Cache",
        "Local Application Data",
        "My Computer",
        "My Documents",
        "My Music",
        "My Pictures",
        "Personal",
        "Program Files",
        "Programs",
        "Recent",
        "Send To",
        "Start Menu",
        "Startup",
        "System",
        "Temp",
        "Templates",
        "Windows"
      };

      return ( names[ (int)specialDir_ ] );

    }

    /// <summary>
    /// Token form of a SpecialDirEx name wrapped in braces, so Temp gives "{Temp}". This array must
    /// stay identical to the one in GetSpecial for tokens to parse back.
    /// </summary>
    public static string GetName( SpecialDirEx specialDirEx_ ) {

      string[] names = {

        "Application Data",
        "Common Application Data",
        "Common Program Files",
        "Cookies",
        "Desktop",
        "Desktop Directory",
        "Favorites",
        "History",
        "Install",
        "Internet Cache",
        "Local Application Data",
        "My Computer",
        "My Documents",
        "My Music",
        "My Pictures",
        "Personal",
        "Program Files",
        "Programs",
        "Recent",
        "Send To",
        "Start Menu",
        "Startup",
        "System",
        "Temp",
        "Templates",
        "Windows",
        "Custom"
      };

      return ( "{" + names[ (int)specialDirEx_ ] + "}" );

    }

    /// <summary>
    /// Display names in SpecialDir order, from ApplicationData through Windows.
    /// </summary>
    public static List<string> GetNames() {

      List<string> names = new List<string>();

      for ( SpecialDir specialDir = SpecialDir.ApplicationData; specialDir <= SpecialDir.Windows; specialDir++ ) {

        names.Add( GetName( specialDir ) );

      }

      return ( names );

    }

    /// <summary>
    /// Brace-wrapped token names in SpecialDirEx order, with Install included and "{Custom}" last.
    /// </summary>
    public static List<string> GetTokenNames() {

      List<string> names = new List<string>();

      for ( SpecialDirEx specialDir = SpecialDirEx.ApplicationData; specialDir <= SpecialDirEx.Custom; specialDir++ ) {

        names.Add( GetName( specialDir ) );

      }

      return ( names );

    }

  }
}
