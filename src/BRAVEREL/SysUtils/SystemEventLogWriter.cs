/*
 * Writes entries to the Windows event log under a named source, registering the source first when
 * it is missing. The constructor settles whether the source exists, and Write only tries to write
 * when it does. Exceptions from registration or writing are kept as text in ErrorInformation
 * rather than thrown.
 */
using System;
using System.Diagnostics;

namespace Braverel.SysUtils
{
  public class SystemEventLogWriter {

    private bool _sourceExists;
    private string _errorInformation = string.Empty;
    private string _source = string.Empty;
    private string _logName = string.Empty;

    public SystemEventLogWriter( string source_, string logName_ ) {

      _sourceExists = TestSource( source_ );

      if ( !_sourceExists ) {

        try {

          EventLog.CreateEventSource( source_, logName_ );

        }
        catch ( Exception exception_ ) {

          _errorInformation = Xception.Traverse( exception_ );

        }

        // This second check decides whether the source and log name are stored and whether Write
        // can succeed.
        _sourceExists = TestSource( source_ );

      }

      if ( _sourceExists ) {

        _source = source_;
        _logName = logName_;

      }

    }

    /// <summary>
    /// Any exception from the lookup counts as the source not existing.
    /// </summary>
    private bool TestSource( string source_ ) {

      try {

        return ( EventLog.SourceExists( source_ ) );

      }
      catch {
      }

      return ( false );

    }

    /// <summary>
    /// Returns true only once the entry is written. False means either no source or a failed write,
    /// and ErrorInformation holds any exception text.
    /// </summary>
    public bool Write( string event_ ) {

      if ( _sourceExists ) {

        try {

          EventLog.WriteEntry( _source, event_ );
          return ( true );

        }
        catch( Exception exception_ ) {

          _errorInformation = Xception.Traverse( exception_ );

        }

      }

      return ( false );

    }

    #region Properties

    public string ErrorInformation {
      get { return _errorInformation; }
    }

    public bool SourceExists {
      get { return _sourceExists; }
    }

    #endregion

  }

}
