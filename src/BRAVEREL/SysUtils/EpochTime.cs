/*
 * Holds a start and an optional end time as whole seconds since the Unix epoch, exposed as
 * strings. Each constructor calls Initialise and picks how the end is set: one year or a given
 * span from now, an explicit time, a fixed constant chosen by EpochTimeEndType, or no end at all.
 */
using System;

using Braverel;

namespace Braverel.SysUtils
{
  public class EpochTime {

    const long UNIX_EPOCH_END = 2147483647;         // 19/01/2038 03:14:07
    const long VIDEO_IPATH_INFINITE = 8999999999999;

    private long _start = -1;
    private long _end = -1;

    public EpochTime() {

      Initialise( DateTime.Now, DateTime.Now.AddYears( 1 ) );

    }

    public EpochTime( EpochTimeEndType endType_ ) {

      Initialise( DateTime.Now, null, endType_ );

    }

    public EpochTime( DateTime startTime_ ) {

      Initialise( startTime_ );

    }

    public EpochTime( DateTime startTime_, DateTime endTime_ ) {

      Initialise( startTime_, endTime_ );

    }

    public EpochTime( TimeSpan timeFromNow_ ) {

      Initialise( DateTime.Now, DateTime.Now.Add( timeFromNow_ ) );

    }

    public EpochTime( TimeSpan timeFromNow_, bool isFuture_ ) {

      Initialise( 
        DateTime.Now,       
        ( isFuture_ ? DateTime.Now.Add( timeFromNow_ ) : DateTime.Now.Subtract( timeFromNow_ ) ) );

    }

    /// <summary>
    /// Times are converted to UTC before the epoch is subtracted, and the cast drops fractions, so
    /// 90.7 seconds after the epoch is stored as 90. With neither end argument, _end stays -1 and
    /// End returns null.
    /// </summary>
    private void Initialise( DateTime startTime_, DateTime? endTime_ = null, EpochTimeEndType? endType_ = null ) {

      _start = (long)( startTime_.ToUniversalTime() - new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc ).ToUniversalTime() ).TotalSeconds;

      if ( endTime_ != null ) {

        _end = (long)( ( (DateTime)endTime_ ).ToUniversalTime() - new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc ).ToUniversalTime() ).TotalSeconds;

      }
      else if ( endType_ != null ) {

        // An EpochTimeEndType value matching neither case leaves _end at -1.
        switch ( (EpochTimeEndType)endType_ ) {

          case EpochTimeEndType.UnixEpochEnd:
            _end = UNIX_EPOCH_END;
            break;

          case EpochTimeEndType.VideoIPathInfinite:
            _end = VIDEO_IPATH_INFINITE;
            break;

        }

      }

    }

    public string End {
      // Any negative end reads as null, including an end time before the epoch.
      get { return ( _end > -1 ? _end.ToString() : null ); }
    }

    public string Start {
      get { return _start.ToString(); }
    }

  }
}
