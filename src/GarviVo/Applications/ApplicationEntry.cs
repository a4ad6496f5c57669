/*
 * Holds one application's metadata as settable properties with no logic of its own, so other code
 * fills and reads every value; IsApple, TrackId and AppGroupKey can only be set from within the
 * declaring assembly.
 */
using System;
using System.Collections.Generic;

namespace GarviVo.Applications
{
	public class ApplicationEntry
	{
		/// <summary>
		/// Starts as an empty string, so ListType reads as empty rather than null until assigned,
		/// though the setter still accepts null.
		/// </summary>
		private string _listType = "";
		/// <summary>
		/// Starts as an empty list, so callers can add to UIDeviceFamily directly; the setter
		/// replaces the whole list, null included.
		/// </summary>
		private List<object> _uiDeviceFamily = new List<object>();

		public string AppName { get; set; }

		public int MainColor { get; set; }

		public string APPSignerIdentity { get; set; }

		public string AppStoreID { get; set; }

		public string AppGenreID { get; set; }

		public string AppStroreFront { get; set; }

		public string DisplayName { get; set; }

		public object IconModedate { get; set; }

		public string ListType
		{
			get { return this._listType; }
			set { this._listType = value; }
		}

		public long AppSize { get; set; }

		public long DocumentSize { get; set; }

		public byte[] AppIcon { get; set; }

		public byte[] AppIconbyte { get; set; }

		public string AppKey { get; set; }

		public string Version { get; set; }

		public string ShortVersion { get; set; }

		public string MinimumOSVersion { get; set; }

		public bool AppShareOpen { get; set; }

		public string ShareGroupName { get; set; }

		public string DTPlatformName { get; set; }

		public string PurchaseDate { get; set; }

		public byte[] iTunesMetadata { get; set; }

		public string AppType { get; set; }

		public string Copyright { get; set; }

		public List<object> UIDeviceFamily
		{
			get { return this._uiDeviceFamily; }
			set { this._uiDeviceFamily = value; }
		}

		public object Folder
		{
			get { return this._folder; }
			set { this._folder = value; }
		}

		/// <summary>
		/// Starts as a plain new object, so Folder is non-null until a caller assigns another
		/// value.
		/// </summary>
		private object _folder = new object();
		public bool IsApple { get; internal set; }

		public string TrackId { get; internal set; }
		/// <summary>
		/// Unlike UIDeviceFamily, this list and CFBundleDocumentTypes have no initializer and stay
		/// null until set.
		/// </summary>
		public List<object> AppGroupKey { get; internal set; }
		public List<object> CFBundleDocumentTypes { get; set; }
	}
}
