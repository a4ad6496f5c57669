/*
 * Caches app data read from a connected device: display names by app key, the key list, a map of
 * deleted keys, icon bytes per key and an untyped icon layout state. Every device read follows the
 * same pattern: OpenAppSpringBoard, one provider call, then CloseAppSpringBoard.
 * GetDeskLayoutAppDic loads names, keys and layout state. Icons are fetched later, one key at a
 * time by GetAppIconData or for every listed key by GetDeviceAppIconData, while
 * GetLocalAppIconData only reads the cache. Refresh paths clear the cached collections before they
 * fetch again.
 */
using System;
using System.Collections.Generic;
using IPhoneConvert;

using ToolsHelper.SysLog;
using ToolsHelper.Tool;

 
using GarviVo;
using IPhoneConnector;

using DorlaNo;

namespace DorlaNo.Parsers.Application
{
    public class AppInfoTools
    {
        private IPod _ipod;
        /// <summary>
        /// Holds the file system provider of _ipod cast to IPhone; it is null when the provider is
        /// not one, and OpenAppSpringBoard tries the cast again.
        /// </summary>
        private IPhone _iphone;

        /// <summary>
        /// Maps app key to display name; each GetAppKeyAndDisplayName result replaces the whole
        /// dictionary rather than merging into it.
        /// </summary>
        private Dictionary<string, string> appNameDicts = new Dictionary<string, string>();

        /// <summary>
        /// AppKeyList and DeletedAppKeyList are passed by ref to GetAppKeyAndDisplayName, which can
        /// fill them or replace the instances.
        /// </summary>
        private List<string> AppKeyList = new List<string>();
        private Dictionary<string, string> DeletedAppKeyList = new Dictionary<string, string>();

        /// <summary>
        /// A key can map to null when a fetch in GetAppIconData returned nothing;
        /// GetDeviceAppIconData fetches such entries again.
        /// </summary>
        private Dictionary<string, byte[]> _appIconDicts = new Dictionary<string, byte[]>();
        public Dictionary<string, byte[]> AppIconDicts
        {
            get { return _appIconDicts; }
            set { _appIconDicts = value; }
        }

        /// <summary>
        /// Layout state as returned by the provider; callers edit it and hand it back through
        /// SetAppIconState.
        /// </summary>
        private List<object> _appIconState = new List<object>();   

        /// <summary>
        /// When true, GetDeskLayoutAppDic also deletes the wallpaper temp file.
        /// </summary>
        private bool _isLoadScreenBackground = false;

        public AppInfoTools(IPod ipod)
        {
            _ipod = ipod;
            appNameDicts = new Dictionary<string, string>();

            if (_ipod != null)
            {
                _iphone = _ipod.FileSystem.GetProvider() as IPhone;   
            }

        }

        public void SetIsLoadScreenBackground(bool isLoad)
        {
            _isLoadScreenBackground = isLoad;
        }

        public bool CheckInstalliBooksApp()
        {
            bool installed = false;
            if (appNameDicts == null)
            {
                appNameDicts = new Dictionary<string, string>();                
            }
            if (appNameDicts.Count == 0)
            {
                // Loads names only when the cache is empty; if the connection cannot open, the
                // dictionary stays empty and the result is false.
                GetDeskTopAppNames(false);
            }
            if (appNameDicts != null && appNameDicts.ContainsKey("com.apple.iBooks"))
            {
                installed = true;
            }
            else
            {
                installed = false;
            }

            return installed;
        }

        public string GetAppDisplayName(string AppKey)
        {
            string displayName = "";
            // Returns an empty string for an unknown key or an empty cache; it never starts a
            // device read.
            if(appNameDicts!=null&&appNameDicts.Count>0&&appNameDicts.ContainsKey(AppKey))
            {
                displayName = appNameDicts[AppKey];
            }

            return displayName;
        }

        public void GetDeskTopAppInfo(bool isRefresh)
        {
            // Without refresh, a load happens only when the icon cache is empty. The refresh
            // branch clears icons, names, layout state and deleted keys, then reloads. Icon bytes
            // are not fetched here.
            if (!isRefresh)
            {
                if (AppIconDicts == null || AppIconDicts.Count == 0)
                {
                    GetDeskLayoutAppDic();
                }                         
            }
            else
            {
                if(AppIconDicts!=null&&AppIconDicts.Count > 0)
                {
                    AppIconDicts.Clear();
                }                
                if(appNameDicts!=null&&appNameDicts.Count>0)
                {
                    appNameDicts.Clear();
                }
                if (_appIconState != null && _appIconState.Count > 0)
                {
                    _appIconState.Clear();
                }
                DeletedAppKeyList.Clear();
                GetDeskLayoutAppDic();
            }            
        }

        /// <summary>
        /// Works like a refresh but keeps the icon cache, so icons already fetched are reused.
        /// </summary>
        public void GetDeskTopAppInfo()
        {
            if (appNameDicts != null && appNameDicts.Count > 0)
            {
                appNameDicts.Clear();
            }
            if (_appIconState != null && _appIconState.Count > 0)
            {
                _appIconState.Clear();
            }
            DeletedAppKeyList.Clear();
            GetDeskLayoutAppDic();            
        }

        public Dictionary<string,string> GetDeleteAppIconList()
        {
            // Returns the live dictionary rather than a copy, so a later Clear in a refresh also
            // empties what the caller holds.
            return DeletedAppKeyList;
        }

        public void GetDeskTopAppNames(bool isRefresh)
        {
            if(!isRefresh)
            {
                if (appNameDicts == null || appNameDicts.Count == 0)
                {
                    if (OpenAppSpringBoard())
                    {
                        appNameDicts = _iphone.GetAppKeyAndDisplayName(ref AppKeyList, ref DeletedAppKeyList);
                        CloseAppSpringBoard();
                    }
                }
            }
            else
            {
                // A refresh clears names and deleted keys but leaves AppKeyList as it is, unlike
                // RefreshAppList.
                if (appNameDicts != null && appNameDicts.Count > 0)
                {
                    appNameDicts.Clear();
                }
                if (DeletedAppKeyList != null && DeletedAppKeyList.Count > 0)
                {
                    DeletedAppKeyList.Clear();
                }

                if (OpenAppSpringBoard())
                {
                    appNameDicts = _iphone.GetAppKeyAndDisplayName(ref AppKeyList, ref DeletedAppKeyList);
                    CloseAppSpringBoard();
                }
            }
        }

        
        public byte[] GetAppIconData(string AppKey)
        {
            byte[] iconData = null;
            try
            {
                // A cache hit returns at once. A missing or null entry is fetched over a fresh
                // connection and stored even when the fetch gives null, so the next call tries
                // again.
                if (AppIconDicts != null && AppIconDicts.Count > 0 && AppIconDicts.ContainsKey(AppKey))
                {
                    iconData = AppIconDicts[AppKey];
                }
                if (iconData == null)
                {
                    // Opens through the provider directly, so _iphone is neither resolved again
                    // nor checked for IsConnected the way OpenAppSpringBoard does.
                    if (_iphone.InitAppIconSpringBoard())
                    {
                        iconData = _iphone.GetAppIconDatas(AppKey);
                        _iphone.CloseAppIconconnect();
                    }
                    if(AppIconDicts == null)
                    {
                        AppIconDicts = new Dictionary<string, byte[]>();
                    }
                    if(AppIconDicts.ContainsKey(AppKey))
                    {
                        AppIconDicts[AppKey] = iconData;
                    }
                    else
                    {
                        AppIconDicts.Add(AppKey, iconData);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.FatalError);
                iconData = null;
                // Closes the connection in case the exception came after it was opened.
                CloseAppSpringBoard();

            }

            return iconData;
        }

        /// <summary>
        /// Open and initialize the AppIcon connection
        /// </summary>
        /// <returns>return true if successful, otherwise return false</returns>
        public bool OpenAppSpringBoard()
        {
            // Returns false, with no connection opened, when there is no device, no IPhone
            // provider, no connection or a failed init.
            if(_ipod ==null)
            {
                return false;
            }
            if(_iphone ==null)
            {
                _iphone = _ipod.FileSystem.GetProvider() as IPhone;  
            }
            if (_iphone == null|| !_iphone.IsConnected)
            {
                return false;
            }           

            if(_iphone.InitAppIconSpringBoard())
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Close the AppIcon Connect
        /// </summary>
        public void CloseAppSpringBoard()
        {
            // Closes only while the device reports a connection.
            if (_iphone != null && _iphone.IsConnected)
            {
                _iphone.CloseAppIconconnect();
            }
        }

        public List<object> GetAppIconState()
        {
            return _appIconState;
        }

        public byte[] GetLocalAppIconData(string AppKey)
        {
            byte[] iconData = null;
            // Reads only the cache. If "com.apple.videos" has no entry but "com.apple.tv" does,
            // the tv icon is returned.
            if (AppIconDicts != null && AppIconDicts.Count > 0)
            {
                if (AppIconDicts.ContainsKey(AppKey))
                {
                    iconData = AppIconDicts[AppKey];
                }
                else if(AppKey == "com.apple.videos" && AppIconDicts.ContainsKey("com.apple.tv"))
                {
                    iconData = AppIconDicts["com.apple.tv"];
                }
            }
            return iconData;
        }

        private void GetDeskLayoutAppDic()
        {            
            // Uses three separate open and close rounds. The first loads names only when the cache
            // is empty, the second always replaces the layout state, and the third deletes the
            // wallpaper temp file when the flag is set. A round whose open fails is skipped
            // without notice.
            if (OpenAppSpringBoard())
            {
                if (appNameDicts == null || appNameDicts.Count == 0)
                {
                    appNameDicts = _iphone.GetAppKeyAndDisplayName(ref AppKeyList, ref DeletedAppKeyList);
                }
                CloseAppSpringBoard();
            }

            if (OpenAppSpringBoard())
            {
                _appIconState = _iphone.GetAppIconState();
                CloseAppSpringBoard();
            }

            // This open only requires a live connection before the delete; nothing is read from
            // the device.
            if (_isLoadScreenBackground && OpenAppSpringBoard())
            {
                Tools.TryDeleteFile(CommonTools.GetWallPaperTempPath());
                CloseAppSpringBoard();
            }
        }



        public void GetDeviceAppIconData()
        {
            // Does nothing until a name load has filled AppKeyList. Each key that is missing or
            // null gets its own connection round.
            if (AppKeyList != null && AppKeyList.Count > 0)
            {
                // for don't reget data if already have.
                foreach (string appKey in AppKeyList)
                {
                    if (!AppIconDicts.ContainsKey(appKey) || AppIconDicts[appKey] == null)
                    {
                        byte[] iconData = null;
                        if (OpenAppSpringBoard())
                        {
                            iconData = _iphone.GetAppIconDatas(appKey);
                            CloseAppSpringBoard();
                            // A null fetch is not stored, so a key that was absent stays absent.
                            if (iconData != null)
                            {
                                if (!AppIconDicts.ContainsKey(appKey))
                                {
                                    AppIconDicts.Add(appKey, iconData);
                                }
                                else if (AppIconDicts[appKey] == null)
                                {
                                    AppIconDicts[appKey] = iconData;
                                }
                            }
                        }
                    }
                }

            }  
        }

        public bool SetAppIconState(List<object> AppIconNewState)
        {
            bool isSuccess = false;
            try
            {
                // Returns false when the connection cannot open or the provider throws.
                if (OpenAppSpringBoard())
                {
                    isSuccess = _iphone.SetAppIconState(AppIconNewState);
                    CloseAppSpringBoard();
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.FatalError);
                isSuccess = false;
                CloseAppSpringBoard();
            }
            return isSuccess;
        }

        /// <summary>
        /// Refresh AppList and Check if the AppKey is installed .
        /// </summary>
        /// <param name="AppKey"></param>
        /// <returns></returns>
        public bool CheckAppInstall(string AppKey)
        {
            // Always fetches from the device before checking, whereas CheckInstalliBooksApp
            // answers from the cached names.
            RefreshAppList();
            if (AppKeyList != null && AppKeyList.Count > 0 && AppKeyList.Contains(AppKey))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Refresh the AppKeyList.
        /// </summary>
        public void RefreshAppList()
        {
            if(AppKeyList == null)
            {
                AppKeyList = new List<string>();
            }
            if(DeletedAppKeyList ==null )
            {
                DeletedAppKeyList = new Dictionary<string, string>();
            }

            // Both collections are emptied first, so a failed open leaves them empty while
            // appNameDicts keeps its previous content.
            AppKeyList.Clear();
            DeletedAppKeyList.Clear();
            if (OpenAppSpringBoard())
            {                
                appNameDicts = _iphone.GetAppKeyAndDisplayName(ref AppKeyList, ref DeletedAppKeyList);
                CloseAppSpringBoard();
            }     
        }
    }


}
