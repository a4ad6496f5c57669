/*
 * Declares the data-access contracts for device information: base query interfaces for each kind,
 * backup variants that add a database path, and service variants that also hold a device handle
 * and insert, modify, delete and count records.
 */
using System.Collections.Generic;
using DorlaNo.Parsers.Contacts;
using GarviVo.Parsers.Information.Model;

namespace GarviVo.Parsers.Information.Interface
{
    /// <summary>
    /// Each backup variant pairs a base query interface with a databasePath property.
    /// </summary>
    public interface IBackupBookmark : IBookmarkBase
    {
        string databasePath { get; set; }

    }

    /// <summary>
    /// Backup contacts also take a separate path for image data.
    /// </summary>
    public interface IBackupContact : IContactBase
    {
        string databasePath { get; set; }
        string ImageDataPath { get; set; }

    }

    public interface ICallHistoryBase
    {
        /// <summary>
        /// Call history takes the iOS version as an argument on every query, while the calendar
        /// backup holds it as a property instead.
        /// </summary>
        List<CallHistory> QueryCallHistory(string iosVersion);
    }

    public interface ISafariHistoryBase
    {
        List<SafariHistory> QuerySafariHistory(bool fromDababase);
    }

    public interface IBackupCallHistory : ICallHistoryBase
    {     
        string databasePath { get; set; }
        /// <summary>
        /// Call history backups carry a contact data path next to the database path.
        /// </summary>
        string contactDataPath { get; set; }
    }


    public interface IBackupNote : INoteBase
    {
        string databasePath { get; set; }

    }

    public interface IBackupSafariHistory : ISafariHistoryBase
    {
        string databasePath { get; set; }
    }


    public interface IBackupCalendar : ICalendarBase
    {
        string databasePath { get; set; }
        string iosVersion { get; set; }

    }

    #region -- Service Base Interface --

    public interface IBookmarkBase
    {
        List<Bookmark> QueryBookmarks();
    }

    public interface ICalendarBase
    {
        List<CalendarEvent> QueryCalendar();
    }
    public interface IContactBase
    {
        List<ContactEntity> QueryContacts();
    }

    public interface INoteBase
    {
        List<Note> QueryNotes();
        List<Note> QueryHightDBNotes();
    }

    #endregion


    #region -- Service Interface --
    /// <summary>
    /// Service variants add the device handle, open and close calls around the edit operations, a
    /// count query, and the underlying service object returned as object.
    /// </summary>
    public interface IServiceBookmark :IBookmarkBase
    {
        IPod devicePod { get; set; }

        bool CheckBookmarkValid();

        bool InsertBookmarks(List<Bookmark> bookmarks);

        bool ModifyBookmarks(List<Bookmark> bookmarks);

        bool DeleteBookmarks(List<Bookmark> bookmarks);

        int QueryBookmarksCount();

        object getBookmarkObject();

        bool OpenBookmarkService();

        void CloseBookmarkService();
        
    }

    public interface IServiceContact :IContactBase
    {
        object getContactObject();
        IPod devicePod { get; set; }

        /// <summary>
        /// Contacts expose an iCloud check where the other services expose a validity check.
        /// </summary>
        bool CheckIsIcloudOpen();

        /// <summary>
        /// Contact insert returns a list of ContactEntity, while the bookmark, note and calendar
        /// inserts return bool.
        /// </summary>
        List<ContactEntity> InsertContacts(List<ContactEntity> contacts);

        bool ModifyContacts(List<ContactEntity> contacts);

        bool DeleteContacts(List<ContactEntity> contacts);

        int QueryContactsCount();

        bool OpenContactService();

        void CloseContactService();
    }
    public interface IServiceNote :INoteBase
    {
        IPod devicePod { get; set; }

        bool CheckNoteValid();

        bool InsertNotes(List<Note> notes);

        bool ModifyNotes(List<Note> notes);

        bool DeleteNotes(List<Note> notes);

        int QueryNotesCount();

        bool OpenNoteService();

        void CloseNoteService();

        object getNoteObject();
    }
    public interface IServiceCalendar :ICalendarBase
    {
        object getCalendarObject();
        IPod devicePod { get; set; }

        bool CheckCalendarValid();

        bool InsertCalendars(List<CalendarEvent> calendars);

        /// <summary>
        /// Calendar modify takes the full event list as well as the changed events.
        /// </summary>
        bool ModifyCalendars(List<CalendarEvent> calendars,List<CalendarEvent> AllCalendars);

        bool DeleteCalendars(List<CalendarEvent> calendars);

        int QueryCalendarsCount();

        bool OpenCalendarService();

        void CloseCalendarService();
    }
    #endregion
}
