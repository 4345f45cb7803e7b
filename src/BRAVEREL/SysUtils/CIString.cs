/*
 * Wraps a string whose equality with plain strings or other instances ignores letter case.
 */
using System;

namespace Braverel.SysUtils
{
  public class CIString {

    private string _value = string.Empty;

    public CIString() {
    }

    public CIString( string value_ ) {

      _value = value_;

    }

    public string Value {

      get { return _value; }
      set { _value = value; }

    }

    public override string ToString() {
        return _value;
    }

    /// <summary>
    /// Both sides are lower-cased with the current culture before comparing, so "Abc" equals "aBC"
    /// and a CIString holding "ABC". A null argument or any other type gives false.
    /// </summary>
    public override bool Equals( object obj ) {

      if( obj != null &&
        ( obj is string || obj is CIString ) ) {

        return ( _value.ToLower().Equals( ( obj is string ? (string)obj : ( (CIString)obj ).Value ).ToLower() ) );

        }

      return false;

    }

    /// <summary>
    /// Hashes the lower-case value, as Equals compares it, so equal values hash alike.
    /// </summary>
    public override int GetHashCode() {

      return _value.ToLower().GetHashCode();

    }

  }
}
