/*
 * Inclusive integer range test.
 */
using System;

namespace Braverel.SysUtils
{
  public class Range {

    private int _lower;
    private int _upper;

    /// <summary>
    /// When lower_ exceeds upper_, nothing is stored and both bounds stay zero, so only 0 is then
    /// in range.
    /// </summary>
    public Range( int lower_, int upper_ ) {

      if ( lower_ <= upper_ ) {

        _lower = lower_;
        _upper = upper_;

      }

    }

    public bool IsInRange( int number_ ) {

      return ( number_ >= _lower && number_ <= _upper );

    }

    public int Lower {
      get { return _lower; }
    }

    public int Upper {
      get { return _upper; }
    }

    public bool IsValid {
      get { return ( _lower <= _upper ); }
    }

  }
}
