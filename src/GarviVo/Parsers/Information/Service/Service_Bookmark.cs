/*
 * Reads, counts, inserts, modifies and deletes device bookmarks by exchanging plist messages over
 * a mobile sync session held by one shared MobieSyncBase instance. Each public operation starts a
 * session for the bookmark domain, sends or reads its messages, and ends the session only when the
 * sync status reports success. Reading turns the reply dictionary, keyed by record key, into
 * Bookmark objects. Writing goes the other way, building one process-changes message per bookmark.
 * The device must be handed to the sync instance through devicePod and OpenBookmarkService before
 * any session is started, and CloseBookmarkService releases it.
 */
using GarviVo.CommonEnum;
using GarviVo.Parsers.Information.Interface;
using GarviVo.Parsers.Information.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;


namespace GarviVo.Parsers.Information.Service
{
    public class Service_Bookmark:IServiceBookmark, IBookmarkBase
    {
        #region Private Instances
        /// <summary>
        /// Set by QueryBookmarks to the raw reply dictionary (record key to record fields) before
        /// the conversion to Bookmark objects.
        /// </summary>
        Dictionary<string, object> AllBookmarksDict;
        #endregion

        #region Public Interface Implementation

        public Service_Bookmark()
        {
            // The sync wrapper exists from construction, but it has no device until devicePod is
            // set or OpenBookmarkService runs.
            mobieSyncInstence = new MobieSyncBase();
        }
        
        /// <summary>
        /// Add a bookmark complete event handler.
        /// </summary>
        /// <param name="bookmarkName"></param>
        public delegate void AddBoomarkCompleteHandler(string bookmarkName);
        /// <summary>
        /// Raised for every non-folder bookmark after its insert message is sent, even when no
        /// reply came back, so a failed item raises both this and FailOrSkipEvent.
        /// </summary>
        public event AddBoomarkCompleteHandler AddBoomarkCompleteEvent;

        /// <summary>
        /// When set to true, InsertBookmarks skips the next list entry, reports it with isFail
        /// false and clears the flag, so each setting skips exactly one item.
        /// </summary>
        public bool isSkip = false;
        /// <summary>
        /// isFail is true when an insert got no reply and false when the item was skipped through
        /// isSkip.
        /// </summary>
        public delegate void FailOrSkipHandler(Bookmark item, bool isFail);
        public event FailOrSkipHandler FailOrSkipEvent;

        /// <summary>
        /// Check if the bookmark can be manipulated..
        /// </summary>
        /// <returns></returns>
        public bool CheckBookmarkValid()
        {
            return mobieSyncInstence.IsICloudOpen(ServiceType.Bookmarks);
        }

        /// <summary>
        /// Qeury All the bookmarks information..
        /// </summary>
        /// <returns>A list of bookmarks</returns>
        public List<Bookmark> QueryBookmarks()
        {
            // Stays null when any step throws, so callers get null on failure but an empty list
            // when the reply held no dictionary.
            List<Bookmark> bookmarks = null;
            try
            {
                List<object> replies = mobieSyncInstence.StartQuerySession(ServiceParameter.BookmarkDomain);
                Dictionary<string, object> bookmarkDictTemp = mobieSyncInstence.GetDictionaryFromReply(replies);
                AllBookmarksDict = bookmarkDictTemp;
                // Keeps sending SendMsg and reading replies until the device answers
                // SDMessageDeviceReadyToReceiveChanges, or until a reply is null or empty. The
                // session is ended only after this.
                do
                {
                    replies = mobieSyncInstence.SendMessageGetReply(mobieSyncInstence.mobieSync.SendMsg, true);
                } while (replies != null && replies.Count > 0 && replies[0].ToString().Trim() != "SDMessageDeviceReadyToReceiveChanges");

                //End the sync session if successful...
                if (mobieSyncInstence.mobieSync.MobileSyncStatus)
                {
                    mobieSyncInstence.EndSession(ServiceParameter.BookmarkDomain);
                }
                // Conversion runs even when the session was not ended because the sync status was
                // false.
                bookmarks = ConvertDictionaryToBookmarks(bookmarkDictTemp);
            }
            catch (Exception e)
            {
                LogMessager.WriteInfo(string.Format("QueryBookmarks Failed!Message:{0},Stack:{1}",e.Message,e.StackTrace));
            }
            
            return bookmarks;
        }

        /// <summary>
        /// QUery the numbers of bookmarks on device.
        /// </summary>
        /// <returns></returns>
        public int QueryBookmarksCount()
        {
            // Unlike QueryBookmarks, this method has no try/catch, so exceptions from the session
            // or the casts reach the caller.
            int count = 0;
            List<object> replies = mobieSyncInstence.StartQuerySession(ServiceParameter.BookmarkDomain);

            Dictionary<string, object> bookmarkDict = null;
            if (replies != null)
            {
                foreach (var reply in replies)
                {
                    // Every reply is scanned, and the last one that is a dictionary wins.
                    if (typeof(Dictionary<string, object>).IsAssignableFrom(reply.GetType()))
                    {
                        bookmarkDict = (Dictionary<string, object>)reply;
                    }
                }
            }

            if (bookmarkDict != null)
            {
                foreach (var item in bookmarkDict.Values)
                {
                    var typedItem = item as Dictionary<string, object>;
                    // Each value is expected to be a record dictionary; any other value gives a
                    // null typedItem here.
                    foreach (var key in typedItem.Keys)
                    {
                        // Counts record keys whose name contains "url", so {name, url} plus a
                        // folder {name} gives 1, while a record with two such keys would count
                        // twice.
                        if (key.Contains("url"))
                        {
                            count++;
                        }
                    }
                }
            }

            if (mobieSyncInstence.mobieSync.MobileSyncStatus)
            {
                mobieSyncInstence.EndSession(ServiceParameter.BookmarkDomain);
            }

            return count;
        }

        /// <summary>
        /// Sync the bookmarks information to ios device.
        /// </summary>
        /// <param name="bookmarks"></param>
        /// <returns></returns>
        public bool InsertBookmarks(List<Bookmark> bookmarks)
        {
            
            List<object> replies = null;

            // The insert session uses the bookmark anchor and must be open before any change
            // message is sent.
            mobieSyncInstence.InsertSession(ServiceParameter.BookmarkDomain, ServiceParameter.BookmarkAnchor);
            
            foreach (var bookmark in bookmarks)
            {
                if (isSkip)
                {
                    isSkip = false;
                    //isFailed:false is skip. 
                    if (FailOrSkipEvent != null) { FailOrSkipEvent(bookmark, false); }
                    continue;
                }

                // The skip check runs first, so a pending skip is used up by a null entry too, and
                // that null is passed to FailOrSkipEvent.
                if (bookmark == null) continue;

                string strPlist = PListReadWrite.writeXml(PrepareBookmarkPlist(bookmark, InformationOperationType.Insert));
                replies = mobieSyncInstence.SendMessageGetReply(strPlist, true);

                // Folders are sent like other records but raise no events.
                if (bookmark.IsFolder == false)
                {
                    if (replies == null || replies.Count == 0)
                    {
                        if (FailOrSkipEvent != null) { FailOrSkipEvent(bookmark, true); }
                    }
                    if (null != AddBoomarkCompleteEvent)
                    {
                        AddBoomarkCompleteEvent(bookmark.Name);
                    }
                }
            }
                        
            //End the sync session if successful...
            if (mobieSyncInstence.mobieSync.MobileSyncStatus)
            {
                mobieSyncInstence.EndSession(ServiceParameter.BookmarkDomain);
            }
            // Returns true whatever the replies were; per-item failures are reported only through
            // FailOrSkipEvent.
            return true;
        }

        public bool ModifyBookmarks(List<Bookmark> bookmarks)
        {
            // Replies to each modify message are read but not checked, and the method returns true
            // regardless.
            mobieSyncInstence.ModifySession(ServiceParameter.BookmarkDomain, ServiceParameter.BookmarkAnchor);
            foreach (var bookmark in bookmarks)
            {
                string strPlist = PListReadWrite.writeXml(PrepareBookmarkPlist(bookmark, InformationOperationType.Modify));                

                //Send Modify plist
                var replies = mobieSyncInstence.SendMessageGetReply(strPlist, true);
            }
            //End the sync session if successful...
            if (mobieSyncInstence.mobieSync.MobileSyncStatus)
            {
                mobieSyncInstence.EndSession(ServiceParameter.BookmarkDomain);
            }
            return true;
        }

        public bool DeleteBookmarks(List<Bookmark> bookmarks)
        {            
            string strPlist = "";            
            // Deletion also opens a modify session; the delete comes from the message content,
            // where the record key maps to the empty-parameter marker.
            mobieSyncInstence.ModifySession(ServiceParameter.BookmarkDomain, ServiceParameter.BookmarkAnchor);                        
            foreach (var bookmark in bookmarks)
            {
                strPlist = PListReadWrite.writeXml(PrepareBookmarkPlist(bookmark, InformationOperationType.Delete));
                //Send Delete plist
                var replies = mobieSyncInstence.SendMessageGetReply(strPlist, true);
            }
            //End the sync session if successful...
            if (mobieSyncInstence.mobieSync.MobileSyncStatus)
            {
                mobieSyncInstence.EndSession(ServiceParameter.BookmarkDomain);
            }
            return true;
        }
        #endregion

        #region Private

        //Return a plist to process the manipulate...
        private List<object> PrepareBookmarkPlist(Bookmark bookmark, InformationOperationType operateType)
        {
            // Message layout: command, domain, record dictionary, false, marker. For a delete of
            // key K it is ["SDMessageProcessChanges", BookmarkDomain, {K:
            // "___EmptyParameterString___"}, false, "___EmptyParameterString___"].
            List<object> plist = new List<object>();
            plist.Add("SDMessageProcessChanges");
            plist.Add(ServiceParameter.BookmarkDomain);

            Dictionary<string, object> oneItem = new Dictionary<string, object>();
            switch (operateType)
            {
                case InformationOperationType.Insert:
                    oneItem = ConvertBookmarksToDictionary(bookmark); break;
                case InformationOperationType.Modify:
                    oneItem = ConvertBookmarksToDictionary(bookmark); break;
                case InformationOperationType.Delete:
                    oneItem.Add(bookmark.Key, "___EmptyParameterString___"); break;
                // Any other operation type leaves the record dictionary empty.
                default:
                    break;
            }

            plist.Add(oneItem);
            plist.Add(false);
            plist.Add("___EmptyParameterString___");
            return plist;
        }

        /// <summary>
        /// Convert the dictionary object to Bookmark class object.
        /// </summary>
        /// <param name="dictConverted"></param>
        /// <returns></returns>
        private List<Bookmark> ConvertDictionaryToBookmarks(Dictionary<string, object> dictConverted)
        {
            List<Bookmark> bookmarks = new List<Bookmark>();
            
            // A null reply dictionary yields an empty list rather than null.
            if (dictConverted == null) return bookmarks;

            foreach (var item in dictConverted)
            {
                Bookmark originalBookmark = new Bookmark();                
                // add the key firstly...
                originalBookmark.Key = item.Key;

                Dictionary<string, object> itemDict = new Dictionary<string, object>();
                // Throws InvalidCastException when a value is not a dictionary. Inside
                // QueryBookmarks, that is logged and null is returned.
                itemDict = (Dictionary<string, object>)item.Value;

                foreach (var key in itemDict.Keys)
                {
                    switch (key)
                    {
                        case "name":
                            {
                                // A null name becomes an empty string, so Name is never null for
                                // records that have a name key.
                                originalBookmark.Name = (itemDict[key]==null) ? "" : (string)itemDict[key]; break;
                            }
                        case "com.apple.syncservices.RecordEntityName":
                            {
                                originalBookmark.RecordEntityName = (string)itemDict[key];
                                // A record is a folder when its entity name contains "folder" in
                                // any case. IsFolder is never set back to false here.
                                if (originalBookmark.RecordEntityName.ToLower().Contains("folder"))
                                {
                                    originalBookmark.IsFolder = true;
                                }
                                break;
                            }
                        case "url":
                            {
                                originalBookmark.Url = (itemDict[key] != null) ? (string)itemDict[key] : "";
                                break;
                            }
                        case "parent":
                            {
                                // Each parent entry is cast to string and appended in order.
                                List<object> parents = (List<object>)itemDict[key];
                                if (parents != null)
                                {
                                    foreach (var parent in parents)
                                    {
                                        originalBookmark.ParentKeys.Add((string)parent);
                                    }
                                }
                                break;
                            }
                        case "position":
                            {
                                // Unboxing needs a stored long; a boxed int would throw
                                // InvalidCastException.
                                originalBookmark.Position = (long)itemDict[key];
                                break;
                            }
                        default: break;
                    }
                }
                bookmarks.Add(originalBookmark);
            }
            return bookmarks;
        }

        /// <summary>
        /// Convert the bookmark classes object to dictionary.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private Dictionary<string, object> ConvertBookmarksToDictionary(Bookmark item)
        {
            Dictionary<string, object> dictOneKey = new Dictionary<string, object>();
            Dictionary<string, object> oneDict = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(item.Name))
            {
                oneDict.Add("name", item.Name);
            }
            // Unlike name and url, the entity name is always written, even when it is null.
            oneDict.Add("com.apple.syncservices.RecordEntityName", item.RecordEntityName);
            if (!string.IsNullOrEmpty(item.Url))//It also maybe have the folder element will no url property.
            {
                oneDict.Add("url", item.Url);
            }
            if (item.ParentKeys != null && item.ParentKeys.Count > 0)
            {
                List<object> parents = new List<object>();
                // Only the first parent key is sent, so a bookmark read with several parents is
                // written back with one.
                parents.Add(item.ParentKeys[0]);
                oneDict.Add("parent", parents);
            }
            if (!string.IsNullOrEmpty((item.Position.ToString())))
            {
                oneDict.Add("position", item.Position);
            }
            // The record is wrapped under its key, giving the same key-to-fields shape that
            // ConvertDictionaryToBookmarks reads.
            dictOneKey.Add(item.Key, oneDict);
            return dictOneKey;
        }
        #endregion

        #region IPodMusic Members

        IPod _ipod = null;
        /// <summary>
        /// Setting the device also passes it to the sync instance, so later sessions run against
        /// this device.
        /// </summary>
        public IPod devicePod
        {
            set
            {
                _ipod = value;
                mobieSyncInstence.ipod = _ipod;
            }
            get
            {
                return _ipod;
            }
        }

        //Implement the interface
        public bool OpenBookmarkService()
        {
            // Passes the device again, so the value from devicePod is used even if the sync
            // instance's device was changed elsewhere.
            mobieSyncInstence.ipod = _ipod;
            return mobieSyncInstence.OpenMobileSync(ServiceType.Bookmarks);
        }

        /// <summary>
        /// One sync instance is shared by every operation, so the session methods above run one
        /// after another on the same connection.
        /// </summary>
        MobieSyncBase mobieSyncInstence;
        public void CloseBookmarkService()
        {
            mobieSyncInstence.CloseMobileSync();
        }
        #endregion

        #region IBookMarksService Members

        public object getBookmarkObject()
        {
            // Returns this service instance itself as the bookmark object.
            return this;
        }

        #endregion
    }
}
