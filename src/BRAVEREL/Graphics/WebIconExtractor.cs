using System;
using System.IO;
using System.Net;
using System.Drawing;
using System.Runtime.InteropServices;
using Braverel.SysUtils;

namespace Braverel.Graphics
{
	#region WebIconExtractor Class

	/// <summary>
	/// Downloads the favicon of a web site.
	/// </summary>
	public class WebIconExtractor
	{
		#region Constructor

		public WebIconExtractor(string url_)
		{
			// check for url being correct
			_isValidUrl = ((0 == url_.ToLower().IndexOf("http://")) || ((0 == url_.ToLower().IndexOf("https://"))));

			if (_isValidUrl)
			{
				// set up our source url and root url
				int index = url_.IndexOf("://");
				string httplevel = url_.Substring(0, index);
				_urlRoot = url_.Substring(index + 3);

				while (_urlRoot.Contains("/")) 
				{
					_urlRoot = _urlRoot.Substring(0, _urlRoot.IndexOf("/"));
				}

				_urlRoot = httplevel + "://" + _urlRoot + "/favicon.ico";

				if (url_.ToLower().LastIndexOf("/favicon.ico") != url_.Length - "/favicon.ico".Length) 
				{
					url_ += "/favicon.ico";
				}

				_url = url_;
			}

			// make sure any existing temporary file is deleted
			DeleteTempFile();
		}

		#endregion

		#region Destructor

		/// <summary>
		/// Only the GetIcon() overload sets _dispose, so a file written by GetIcon(string) is kept.
		/// </summary>
		~WebIconExtractor()
		{
			// Delete the temporary file on destruction if GetIcon() created it
			if (_dispose)
			{
				DeleteTempFile();
			}
		}

		#endregion


		#region helper functions

		private void DeleteTempFile()
		{
			if (File.Exists(_filename))
				try
				{
					File.Delete(_filename);
				}
				catch ( IOException )
				{
				}
		}

		#endregion

						
		#region GetIconToFile - main function to grab the favicon and save to file (returns true if succesful)

		/// <summary>
		/// An empty filename keeps the fixed temp path, so every instance shares the same temporary
		/// file.
		/// </summary>
		private bool GetIconToFile(string filename_) 
		{
			if (filename_.Length > 0)
			{
				_filename = filename_;
			}
		
			// check if we're trying the root level URL for the website
			if (_tryRoot)
			{
				// Once _tryRoot is set it stays set, so later calls on this instance always use
				// the root url.
				_url = _urlRoot;
			}

			// set up the initial streams/http requests/responses.  We'll try and get the icon and save to file.
			// If something goes wrong, we'll tidy things up and return false
			Stream iconStream = null;
			WebResponse webResponseObject = null;

			WebRequest webRequestObject;

			try
			{
				webRequestObject = WebRequest.Create(_url);
			}
			catch (UriFormatException)
			{
				return false;
			}
			
			// 10 second timeout
			webRequestObject.Timeout = 10000;

			try 
			{
				webResponseObject = webRequestObject.GetResponse();

				// A response with no declared length, reported as zero or -1, is treated as
				// failure even if it has a body.
				if (webResponseObject.ContentLength > 0) 
				{
					bool ret;

					// save the icon to the temporary file
					ret = true;

					iconStream = webResponseObject.GetResponseStream();

					try 
					{
						// Save with no format writes the image in its decoded format, which is not
						// necessarily .ico.
						using (Image image = Image.FromStream(iconStream))
						{
							image.Save(_filename);
						}
					} 
					catch (ArgumentException)
					{
						ret = false;
					} 
					catch (ExternalException)
					{
						ret = false;
					} 

					iconStream.Close();
					iconStream.Dispose();

					return ret;
				} 
			} 
			catch (WebException ex)
			{
				// An error status still comes with a response that holds the connection.
				if (null != ex.Response)
				{
					ex.Response.Close();
				}
			}
			finally
			{
				if (null != webResponseObject)
				{
					webResponseObject.Close();
				}
			}

			return false;
		}

		#endregion

		#region GetIcon() - gets the icon from the specified web address and returns a bitmap (note that we dispose of the temp file when the destructor occurs)

		public Bitmap GetIcon() 
		{
			if (_isValidUrl) 
			{
				_dispose = true;

				if (GetIconToFile(String.Empty)) 
				{
					// The Bitmap keeps the file open, so the finalizer's delete can fail and is
					// silently skipped.
					return new Bitmap(_filename);
				}
				else
				{
					if (_tryRootlevelOnFailure && !_tryRoot)
					{
						_tryRoot = true;
						if (GetIconToFile(String.Empty))
							return new Bitmap(_filename);
					}
				}
			}

			return null;
		}

		#endregion
		
		#region GetIcon(string) - gets the icon from the specified web address and saves to a filename - returns true if successful (temp file retained)

		public bool GetIcon(string filename_)
		{
			if (_isValidUrl) 
			{
				_dispose = false;

				bool gotIcon = GetIconToFile(filename_);

				if (!gotIcon && _tryRootlevelOnFailure && !_tryRoot)
				{
					_tryRoot = true;
					return GetIconToFile(filename_);
				}

				return gotIcon;
			}

			return false;
		}
	
		#endregion

		#region Properties

		public bool TryRootlevelOnFailure 
		{
			get { return _tryRootlevelOnFailure; }
			set { _tryRootlevelOnFailure = value;}
		}

		public bool IsValidUrl 
		{
			get { return _isValidUrl; }
		}

		#endregion

		#region Fields

		private bool _dispose;
		private bool _tryRootlevelOnFailure;
		private bool _isValidUrl;
		private bool _tryRoot;

		private string _filename = DirFuncs.IncludeTrailingBackslash(System.IO.Path.GetTempPath()) + "5fc58084-29e4-48fe-b38c-c90ed2c8247e.tmp";
		private string _url = String.Empty;
		private string _urlRoot = String.Empty;

		#endregion
	}

	#endregion
}
