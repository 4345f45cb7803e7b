/*
 * Builds a per-user folder path under the application data directory from an optional author and
 * application title, and can create that folder on disk. Both constructors run Initialise, which
 * fixes the path once; Create, Exists and Path all work from that stored path.
 */
using System.IO;

namespace Braverel.SysUtils
{
  public class AppDataDirectory {

    private string _author = string.Empty;
    private string _applicationTitle = string.Empty;
    private string _path = string.Empty;

    public AppDataDirectory( string author_, string applicationTitle_ ) {

      Initialise( author_, applicationTitle_, true );

    }

    public AppDataDirectory( string author_, string applicationTitle_, bool create_ ) {

      Initialise( author_, applicationTitle_, create_ );

    }

    /// <summary>
    /// Each non-empty part adds one level ending in a separator, so author "A" and title "T" give
    /// the application data folder followed by A\T\. Empty parts are skipped, and a null part
    /// throws at its Length check.
    /// </summary>
    private void Initialise( string author_, string applicationTitle_, bool create_ ) {

      _author = author_;
      _applicationTitle = applicationTitle_;

      _path = SpecialDirectory.GetWithTrailingBackslash( SpecialDir.ApplicationData );

      if ( _author.Length > 0 ) {

        _path = _path + _author + System.IO.Path.DirectorySeparatorChar;

      }

      if ( _applicationTitle.Length > 0 ) {

        _path = _path + _applicationTitle + System.IO.Path.DirectorySeparatorChar;

      }

      if ( create_ ) {

        Create();

      }

    }

    /// <summary>
    /// Returns a fresh existence check made after the creation attempt, not the outcome of
    /// CreateDirectory itself.
    /// </summary>
    public bool Create() {

      if ( !Directory.Exists( _path ) ) {

        Directory.CreateDirectory( _path );

      }

      return Directory.Exists( _path );

    }

    public string Author {
      get { return _author; }
    }

    public string ApplicationTitle {
      get { return _applicationTitle; }
    }

    public bool Exists {
      get { return Directory.Exists( _path ); }
    }

    public string Path {
      get { return _path; }
    }

  }
}
