/*
 * Keeps one process-wide cache of photo database accessors and one of photo statistics, both keyed
 * by device serial number and filled lazily from the device that CIPodManager returns for that
 * serial. GetPhotoDataAccess creates and loads an accessor on first request, RefreshPhotoData
 * reloads a cached one at most once until its serial is reset, and LoadPhotoStats reloads
 * statistics on every call. photoLock guards the accessor cache and refresh bookkeeping,
 * photoStatsLock guards the statistics cache, and accessor errors are relayed through
 * PhotoDBErrorMsgEvent.
 */
using System.Collections.Generic;
using DorlaNo.Parsers.Photo;
using TinyPhotoSupport.PListParser;
using TinyPhotoSupport.PListParser.ThirdPart;
using DorlaNo;
using GarviVo.CPod;

namespace GarviVo.Parsers.Photo
{
    public class PhotoManage
    {

        /// <summary>
        /// Guards CachesPhotoStatsData in LoadPhotoStats and RemovePhotoDataCaches; it is separate
        /// from photoLock, so loading statistics does not wait on loading photos.
        /// </summary>
        private object photoStatsLock = new object();
        /// <summary>
        /// Guards CachesPhotoData, isRefreshComplete and the completed-serial set inside this
        /// class's methods.
        /// </summary>
        private object photoLock = new object();
        private Dictionary<string, PhotoDataAccess> _cachesPhotoData = new Dictionary<string, PhotoDataAccess>();
		
		/// <summary>
		/// An entry is added by GetPhotoDataAccess and is disposed and dropped by
		/// RemovePhotoDataCaches.
		/// </summary>
		public Dictionary<string, PhotoDataAccess> CachesPhotoData
		{
			get { return _cachesPhotoData; }
			set { _cachesPhotoData = value; }
		}
		
		private Dictionary<string, PhotoStatsData> _cachesPhotoStatsData = new Dictionary<string, PhotoStatsData>();
		
		public Dictionary<string, PhotoStatsData> CachesPhotoStatsData
		{
			get { return _cachesPhotoStatsData; }
			set { _cachesPhotoStatsData = value; }
		}

		/// <summary>
		/// Set false by a RefreshPhotoData call that asks for a reset, and true at the end of every
		/// RefreshPhotoData call for any serial, so it reflects only the latest refresh.
		/// </summary>
		public bool isRefreshComplete;
		
		// Serial numbers whose refresh is complete, so one device's refresh does not skip another's.
		private HashSet<string> _refreshCompleteSerials = new HashSet<string>();
		
		
        private static PhotoManage _instence = null;
        /// <summary>
        /// Creates the shared instance on the first call and returns that same instance afterwards.
        /// </summary>
        public static PhotoManage getInstence()
        {
            if (_instence == null)
            {
                _instence = new PhotoManage();
                return _instence;
            }
            else
                return _instence;
        }

        public delegate void PhotoDBErrorMsgHandle(string message);

        public event PhotoManage.PhotoDBErrorMsgHandle PhotoDBErrorMsgEvent;
		

		
		/// <summary>
		/// On a miss this builds an accessor, hooks its error event, loads the device's photo data
		/// while still holding photoLock, and then caches it. A second caller for the same serial
		/// waits and then gets the cached accessor.
		/// </summary>
		public PhotoDataAccess GetPhotoDataAccess(string serialNumber)
		{
			PhotoDataAccess photoDataAccess;
			lock (photoLock)
			{
				if (CachesPhotoData.ContainsKey(serialNumber))
				{
					photoDataAccess = CachesPhotoData[serialNumber];
				}
				else
				{
				    IPod iPod = CIPodManager.getInstence().GetCIPodByKey(serialNumber);
					PhotoDataAccess dataAccess = new PhotoDataAccess();
                    dataAccess.PhotoDBErrorMsgEvent+=new PhotoDataAccess.PhotoDBErrorMsgHandler(PhotoDataAccess_PhotoDBErrorMsgEvent);
					dataAccess.LoadDevicePhotoData(iPod);
                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Start load ({0}) device photo.", serialNumber));
					if (!CachesPhotoData.ContainsKey(serialNumber))
					{
						CachesPhotoData.Add(serialNumber, dataAccess);
					}
					photoDataAccess = dataAccess;
					
				}
			}
			return photoDataAccess;
		}

        /// <summary>
        /// Forwards an accessor's error message to PhotoDBErrorMsgEvent; the message is dropped
        /// when nothing is subscribed.
        /// </summary>
        void PhotoDataAccess_PhotoDBErrorMsgEvent(string message)
        {
            if (PhotoDBErrorMsgEvent != null)
            {
                PhotoDBErrorMsgEvent(message);
            }
        }
		
		/// <summary>
		/// Reloads a cached accessor at most once per serial until a caller passes
		/// isSetRefreshCompleteToFalse as true. It returns null without loading when no accessor is
		/// cached, yet still marks the serial complete. Example: two calls with the defaults reload
		/// once, and the second call returns the cached accessor untouched.
		/// </summary>
		public PhotoDataAccess RefreshPhotoData(string serialNumber ,NewPhotoAlbum photoAlbum = null, bool isRefreshAll = true, bool isSetRefreshCompleteToFalse = false)
		{
			lock(photoLock)
			{
			    if (isSetRefreshCompleteToFalse)
			    {
			        isRefreshComplete = false;
			        _refreshCompleteSerials.Remove(serialNumber);
			    }
				PhotoDataAccess photoDataAccess = null;
                IPod iPod = CIPodManager.getInstence().GetCIPodByKey(serialNumber);
			    if (CachesPhotoData.ContainsKey(serialNumber))
				{
                    photoDataAccess = CachesPhotoData[serialNumber];
					if(!_refreshCompleteSerials.Contains(serialNumber))
					{
					    // The old database file is deleted and the path cleared, so a full reload
					    // fetches a new copy from the device.
					    string photoNativeDbPath = photoDataAccess.PhotoNativeDbPath;
					    photoDataAccess.PhotoNativeDbPath = "";
						// A full reload happens only when the old file was deleted; if the delete
						// fails while isRefreshAll is true, nothing is reloaded, but the serial is
						// still marked complete.
						if(ToolsHelper.Tool.Tools.TryDeleteFile(photoNativeDbPath))
						{
							if (isRefreshAll)
							{
								photoDataAccess.LoadDevicePhotoData(iPod);
							}
						}
						// A partial refresh runs whatever the delete result: a full load when the
						// accessor has no device yet, otherwise RefreshDevicePhotoDb is given
						// photoAlbum, which is null by default.
						if (!isRefreshAll)
						{
						    if (photoDataAccess._ipod == null)
						    {
                                photoDataAccess.LoadDevicePhotoData(iPod);
                            }
						    else
						    {
                                photoDataAccess.RefreshDevicePhotoDb(photoAlbum);
                            }
						}
					}

			    }
			    isRefreshComplete = true;
			    _refreshCompleteSerials.Add(serialNumber);
			    return photoDataAccess;
			}
		}
		
		
		/// <summary>
		/// This takes photoLock and photoStatsLock, so it does not race with the loaders; the
		/// entry is disposed before it is removed.
		/// </summary>
		public void RemovePhotoDataCaches(string serialNumber)
		{
			lock (photoLock)
			{
				if (CachesPhotoData.ContainsKey(serialNumber))
				{
					CachesPhotoData[serialNumber].OnDisposable();
					CachesPhotoData.Remove(serialNumber);
				}
			}
			// The statistics entry is removed under its own lock after photoLock is released, so
			// the two locks are never held together here.
			lock (photoStatsLock)
			{
				if (CachesPhotoStatsData.ContainsKey(serialNumber))
				{
					CachesPhotoStatsData.Remove(serialNumber);
				}
			}
		}
		
		
		/// <summary>
		/// A cached statistics object is not returned as is: its language is updated and its
		/// statistics are reloaded on every call. The default empty lang is passed to UpdateLang
		/// like any other value.
		/// </summary>
		public PhotoStatsData LoadPhotoStats(string serialNumber, string lang = "")
		{
			lock (photoStatsLock)
			{
				PhotoStatsData photoStatsData = null;
				if (CachesPhotoStatsData.ContainsKey(serialNumber))
				{
					photoStatsData = CachesPhotoStatsData[serialNumber];
				}
				if (photoStatsData == null)
				{
					photoStatsData = new PhotoStatsData(CIPodManager.getInstence().GetCIPodByKey(serialNumber));
				}
				if (!CachesPhotoStatsData.ContainsKey(serialNumber))
				{
					CachesPhotoStatsData.Add(serialNumber, photoStatsData);
				}
				photoStatsData.UpdateLang(lang);
				photoStatsData.LoadPhotoStats();
				return photoStatsData;
			}
		}
		
    }
}
