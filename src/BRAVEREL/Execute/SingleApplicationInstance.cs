using System;
using System.Threading;

namespace Braverel.Execute {
	/// <summary>
	/// Helper class to ensure that an instance if only opened once.
	/// </summary>
	public static class SingleApplicationInstance {
		private static Mutex _mutex;
		private static bool _isOnlyInstance;

		/// <summary>
		/// Checks to see if the current instance is the first instance.
		/// </summary>
		/// <param name="guid_">String containing the GUID to use as a name.</param>
		/// <returns>True if the current instance is the first instance, false if not.</returns>
		public static bool IsOnlyInstance(string guid_) {
			if (_mutex==null) {
				// Processes passing the same name share one mutex, so only the first to create it
				// is granted ownership here.
				_mutex=new Mutex(true,guid_);
				// A zero timeout returns at once, giving false while another process still holds
				// the mutex.
				_isOnlyInstance=_mutex.WaitOne(TimeSpan.Zero,true);
				return _isOnlyInstance;
			}
			else return _isOnlyInstance;
		}

		/// <summary>
		/// Closes the current instance and lets others start.
		/// </summary>
		public static void Close() {
			if (_mutex!=null) {
				_mutex.Close();
				_mutex=null;
			}
		}

		/// <summary>
		/// Gets the interface to the mutex.
		/// </summary>
		public static Mutex Mutex {
			get { return _mutex; }
		}

	}
}
