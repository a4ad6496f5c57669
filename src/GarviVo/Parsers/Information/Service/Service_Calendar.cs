/*
 * Reads and writes calendar data on a connected device through a mobile sync session in the
 * calendars domain. It converts between nested string-keyed dictionaries and CalendarEvent,
 * DisplayAlarm, Recurrent and CalendarDomainEvent objects. A read first loads calendar records
 * into AllCalendarsDic through GetCalendarDomains. GetEventData then files event records under
 * their calendars and other records, such as alarms and recurrences, under the events that own
 * them, and ConvertDictionaryToEventCalenders flattens that tree into events. A write opens a
 * session, builds a five-element process-changes message in PrepareCalendarPlist, serializes it as
 * an XML plist, sends it and ends the session. devicePod must be set before any conversion,
 * because every date is shifted by the device's UTC offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarviVo.Parsers.Information.Interface;
using GarviVo.Parsers.Information.Model;
using GarviVo.CommonEnum;
using ToolsHelper.Plist;
namespace GarviVo.Parsers.Information.Service
{
	public class Service_Calendar : IServiceCalendar, ICalendarBase
	{
		public delegate void AddCalendarHandler(string message);

		public delegate void FailOrSkipHandler(CalendarEvent item, bool isFail);

		/// <summary>
		/// Set by a caller to skip work. If InsertCalendars sees it before sending, it reports
		/// every event as skipped. If ConvertCalendarEventToDictionary sees it partway through a
		/// batch, it stops adding events. Either one resets it to false, so setting it once skips
		/// once.
		/// </summary>
		public bool isSkip = false;

		public const string CALENDARS_ENTITY_NAME = "com.apple.syncservices.RecordEntityName";

		public const string DOMAIN_CALENDAR = "com.apple.calendars.Calendar";

		public const string DOMAIN_CALENDARS_EVENT = "com.apple.calendars.Event";

		public const string DOMAIN_CALENDARS_DISPLAYALARM = "com.apple.calendars.DisplayAlarm";

		public const string DOMAIN_CALENDARS_RECURRENCE = "com.apple.calendars.Recurrence";

		public const string ITEM_CALENDAR_KEY = "calendar";

		public const string ITEM_OWNER_KEY = "owner";

		private MobieSyncBase mobieSyncInstence;

		private IPod _ipod;

		/// <summary>
		/// Cache of the read tree, keyed by calendar record key. Each value is a dictionary that
		/// holds the calendar record under DOMAIN_CALENDAR. Once GetEventData runs, it also holds
		/// an event-key map under DOMAIN_CALENDARS_EVENT, and those event records may carry nested
		/// maps of alarm or recurrence records under their entity names.
		/// </summary>
		private Dictionary<string, object> AllCalendarsDic = new Dictionary<string, object>();

		/// <summary>
		/// Raised once for each event as ConvertCalendarEventToDictionary serializes it, carrying
		/// that event's summary.
		/// </summary>
		public event AddCalendarHandler AddCalendarEvent;

		/// <summary>
		/// Reports one event at a time. isFail is false when the batch was skipped through isSkip,
		/// and true when InsertCalendars could not build or confirm the insert.
		/// </summary>
		public event FailOrSkipHandler FailOrSkipEvent;

		public Service_Calendar()
		{
			mobieSyncInstence = new MobieSyncBase();
		}

		public object getCalendarObject()
		{
			return this;
		}

		public bool CheckCalendarValid()
		{
			return mobieSyncInstence.IsICloudOpen(ServiceType.Calendars);
		}

		/// <summary>
		/// Returns true only when the first dictionary in the device's reply has a key "1", which
		/// is the key the first inserted event receives. On any other outcome every event is
		/// reported through FailOrSkipEvent as failed.
		/// </summary>
		public bool InsertCalendars(List<CalendarEvent> calendars)
		{
			if (calendars == null || calendars.Count == 0)
			{
				return false;
			}
			if (isSkip)
			{
				isSkip = false;
				foreach (CalendarEvent item in calendars)
				{
					FailOrSkipEvent?.Invoke(item, isFail: false);
				}
				return false;
			}
			List<object> plist = null;
			List<object> reciveObj = null;
			string plistXml = "";
			// Every event is marked as an event record and tied to one calendar: the DomainKey of
			// the first event in the list. A whole batch therefore goes into a single calendar.
			for (int i = 0; i < calendars.Count; i++)
			{
				calendars[i].RecordEntityName = DOMAIN_CALENDARS_EVENT;
				calendars[i].CalendarBelong = new List<string>();
				calendars[i].CalendarBelong.Add(calendars[0].DomainKey);
			}
			mobieSyncInstence.InsertSession(ServiceParameter.CalendarsDomain, ServiceParameter.CalendarsAnchor);
			// The insert path renumbers the events' keys to 1, 2, 3 and so on, and writes those
			// keys back onto the caller's CalendarEvent objects.
			plist = PrepareCalendarPlist(calendars, InformationOperationType.Insert);
			if (plist == null || plist.Count == 0)
			{
				foreach (CalendarEvent item in calendars)
				{
					FailOrSkipEvent?.Invoke(item, isFail: true);
				}
				return false;
			}
			// The setting is made on the PListReadWrite type itself, so it stays true for later
			// writeXml calls, including the one in DeleteCalendars.
			PListReadWrite.InsertLineBreaks = true;
			plistXml = PListReadWrite.writeXml(plist);
			reciveObj = mobieSyncInstence.SendMessageGetReply(plistXml, ack: true);
			mobieSyncInstence.EndSession(ServiceParameter.CalendarsDomain);
			bool result = false;
			if (reciveObj != null && reciveObj.Count > 0)
			{
				// Only the first dictionary in the reply is checked; the loop stops there whether
				// or not it holds key "1".
				foreach (object reply in reciveObj)
				{
					if (reply is Dictionary<string, object>)
					{
						if (!(reply as Dictionary<string, object>).ContainsKey("1"))
						{
							break;
						}
						result = true;
						break;
					}
				}
			}
			if (!result)
			{
				foreach (CalendarEvent item in calendars)
				{
					FailOrSkipEvent?.Invoke(item, isFail: true);
				}
			}
			return result;
		}

		/// <summary>
		/// Only calendars[0] is used. Its summary, description, url, location and start and end
		/// times are copied onto the record in AllCalendars with the same Key. That record is then
		/// sent as a modify, together with its existing alarms, recurrence and calendar. A true
		/// result only means that a reply came back. If no record in AllCalendars has the key,
		/// sourceCalendars is empty and indexing it throws.
		/// </summary>
		public bool ModifyCalendars(List<CalendarEvent> calendars, List<CalendarEvent> AllCalendars)
		{
			if (AllCalendars == null)
			{
				return false;
			}
			string plistXml = "";
			List<CalendarEvent> sourceCalendars = new List<CalendarEvent>();
			sourceCalendars = AllCalendars.Where((CalendarEvent ca) => ca.Key == calendars[0].Key).ToList();
			sourceCalendars[0].Summary = calendars[0].Summary;
			sourceCalendars[0].Description = calendars[0].Description;
			sourceCalendars[0].Url = calendars[0].Url;
			sourceCalendars[0].Location = calendars[0].Location;
			sourceCalendars[0].TimeStarted = calendars[0].TimeStarted;
			sourceCalendars[0].TimeEnded = calendars[0].TimeEnded;
			mobieSyncInstence.InsertSession(ServiceParameter.CalendarsDomain, ServiceParameter.CalendarsAnchor);
			List<object> plist = PrepareCalendarPlist(sourceCalendars, InformationOperationType.Modify);
			PListReadWrite.InsertLineBreaks = true;
			plistXml = PListReadWrite.writeXml(plist);
			List<object> reciveObj = mobieSyncInstence.SendMessageGetReply(plistXml, ack: true);
			mobieSyncInstence.EndSession(ServiceParameter.CalendarsDomain);
			return reciveObj != null;
		}

		/// <summary>
		/// Sends each event's Key, mapped to a placeholder string, as a delete. A true result only
		/// means a reply arrived. Duplicate keys in the list make Dictionary.Add throw after the
		/// session has opened and before anything is sent.
		/// </summary>
		public bool DeleteCalendars(List<CalendarEvent> calendars)
		{
			string plistXml = "";
			mobieSyncInstence.InsertSession(ServiceParameter.CalendarsDomain, ServiceParameter.CalendarsAnchor);
			plistXml = PListReadWrite.writeXml(PrepareCalendarPlist(calendars, InformationOperationType.Delete));
			List<object> reciveObj = mobieSyncInstence.SendMessageGetReply(plistXml, ack: true);
			mobieSyncInstence.EndSession(ServiceParameter.CalendarsDomain);
			return reciveObj != null;
		}

		/// <summary>
		/// Starts a query session, asks for the next batch with the stored SendMsg, and counts the
		/// records in that one reply. A null reply, or one whose first element is the
		/// ready-to-receive marker, counts as 0. Only one reply is read, so the count covers that
		/// batch alone.
		/// </summary>
		public int QueryCalendarsCount()
		{
			int res = 0;
			List<object> ReciveObj = mobieSyncInstence.StartQuerySession(ServiceParameter.CalendarsDomain);
			if (ReciveObj != null)
			{
				foreach (object item in ReciveObj)
				{
					if (typeof(Dictionary<string, object>).IsAssignableFrom(item.GetType()))
					{
						Dictionary<string, object> dict = (Dictionary<string, object>)item;
					}
				}
			}
			ReciveObj = mobieSyncInstence.SendMessageGetReply(mobieSyncInstence.mobieSync.SendMsg, ack: true);
			if (ReciveObj != null && ReciveObj[0].ToString().Trim() != "SDMessageDeviceReadyToReceiveChanges")
			{
				Dictionary<string, object> keyValuePairs = mobieSyncInstence.GetDictionaryFromReply(ReciveObj);
				if (keyValuePairs != null)
				{
					res = keyValuePairs.Count;
				}
				else
				{
					res = 0;
				}
			}
			else
			{
				res = 0;
			}
			mobieSyncInstence.EndSession(ServiceParameter.CalendarsDomain);
			return res;
		}

		/// <summary>
		/// Refills AllCalendarsDic with calendar records only and returns them as
		/// CalendarDomainEvent objects, ending its own session. Returns null when the query session
		/// could not start.
		/// </summary>
		public List<CalendarDomainEvent> QueryCalendarTypes()
		{
			if (AllCalendarsDic != null && AllCalendarsDic.Keys.Count > 0)
			{
				AllCalendarsDic.Clear();
			}
			List<object> calendarsDicList = null;
			try
			{
				calendarsDicList = mobieSyncInstence.StartQuerySession(ServiceParameter.CalendarsDomain);
			}
			catch (Exception ee)
			{
				calendarsDicList = null;
				ToolsHelper.SysLog.LogMessager.WriteInfo("start query session exception：" + ee.Message);
			}
			finally
			{
				// The session is ended only if the sync connection still reports as open, and this
				// check also runs after an exception.
				if (mobieSyncInstence.mobieSync.MobileSyncStatus)
				{
					mobieSyncInstence.EndSession(ServiceParameter.CalendarsDomain);
				}
			}
			return GetCalendarDomains(calendarsDicList);
		}

		/// <summary>
		/// Reads the number after the first '/', so "x/12" gives 12. Each of these gives 0: a key
		/// without '/'; a key with non-numeric text after the first '/', such as "a/b/3", whose
		/// tail is "b/3"; a null key; an empty key. Distinct keys can therefore share index 0.
		/// </summary>
		private int ConvertKeyIDToIndex(string key)
		{
			int KeyIndex = 0;
			if (!string.IsNullOrEmpty(key))
			{
				if (key.Contains('/'))
				{
					string indexString = key.Substring(key.IndexOf('/') + 1);
					try
					{
						KeyIndex = Convert.ToInt32(indexString);
					}
					catch (Exception err)
					{
						ToolsHelper.SysLog.LogMessager.WriteError("CalenderKeyID To Int32 error ,KeyID:" + key + "ErrorMessage:" + err.Message);
					}
				}
				else
				{
					ToolsHelper.SysLog.LogMessager.WriteDebug("CalenderKeyID Not Contains \"/\",KeyID:" + key);
				}
			}
			return KeyIndex;
		}

		/// <summary>
		/// Loads calendars first if the cache is empty, then opens a second query session to read
		/// event and related records into the cache, and converts the cache to events. Returns null
		/// if the session cannot start, and also if the conversion throws. The cache is not cleared
		/// here, so calendars and events from an earlier load stay unless a new record with the
		/// same key replaces them.
		/// </summary>
		public List<CalendarEvent> QueryCalendar()
		{
			List<CalendarEvent> calendarEvents = null;
			if (AllCalendarsDic == null || AllCalendarsDic.Count == 0)
			{
				QueryCalendarTypes();
			}
			ToolsHelper.SysLog.LogMessager.WriteInfo("Open calendar mobile sync service.");
			List<object> calendarsDicList = null;
			try
			{
				calendarsDicList = mobieSyncInstence.StartQuerySession(ServiceParameter.CalendarsDomain);
			}
			catch (Exception ee)
			{
				calendarsDicList = null;
				ToolsHelper.SysLog.LogMessager.WriteInfo("start query session exception：" + ee.Message);
			}
			// On this failure path CloseMobileSync is also called, which the success path does not
			// do.
			if (calendarsDicList == null || AllCalendarsDic == null)
			{
				if (mobieSyncInstence.mobieSync.MobileSyncStatus)
				{
					mobieSyncInstence.EndSession(ServiceParameter.CalendarsDomain);
					mobieSyncInstence.CloseMobileSync();
				}
				ToolsHelper.SysLog.LogMessager.WriteInfo("Caldner StartQuerySession method return null.");
				return null;
			}
			GetEventData();
			ToolsHelper.SysLog.LogMessager.WriteInfo("Read calendar messge end. close session!");
			if (mobieSyncInstence.mobieSync.MobileSyncStatus)
			{
				mobieSyncInstence.EndSession(ServiceParameter.CalendarsDomain);
			}
			try
			{
				calendarEvents = ConvertDictionaryToEventCalenders(AllCalendarsDic);
			}
			catch (Exception ee)
			{
				ToolsHelper.SysLog.LogMessager.WriteInfo("Convert calendar dictionary exception:" + ee.Message);
			}
			return calendarEvents;
		}

		/// <summary>
		/// Setting the device also passes it to the sync helper. The getter supplies
		/// TimeZoneOffsetFromUTC for every date conversion, so it must be set before events are
		/// read or written.
		/// </summary>
		public IPod devicePod
		{
			get
			{
				return _ipod;
			}
			set
			{
				_ipod = value;
				mobieSyncInstence.ipod = _ipod;
			}
		}

		/// <summary>
		/// Builds the list ["SDMessageProcessChanges", domain, records, false, placeholder], which
		/// always has five elements. Insert and Modify put the converted event map in the third
		/// slot. Delete puts a map of keys to the placeholder string there, and none or Query leave
		/// it null.
		/// </summary>
		public List<object> PrepareCalendarPlist(List<CalendarEvent> calendarEvents, InformationOperationType operationType)
		{
			List<object> plist = new List<object>();
			plist.Add("SDMessageProcessChanges");
			plist.Add(ServiceParameter.CalendarsDomain);
			object calendarValue = null;
			switch (operationType)
			{
			case InformationOperationType.Insert:
				calendarValue = ConvertCalendarEventToDictionary(calendarEvents, isEdit: false);
				break;
			case InformationOperationType.Modify:
				calendarValue = ConvertCalendarEventToDictionary(calendarEvents, isEdit: true);
				break;
			case InformationOperationType.Delete:
			{
				Dictionary<string, object> deleteItems = new Dictionary<string, object>();
				foreach (CalendarEvent item in calendarEvents)
				{
					deleteItems.Add(item.Key, "___EmptyParameterString___");
				}
				calendarValue = deleteItems;
				break;
			}
			case InformationOperationType.none:
				break;
			case InformationOperationType.Query:
				break;
			}
			plist.Add(calendarValue);
			plist.Add(false);
			plist.Add("___EmptyParameterString___");
			return plist;
		}

		/// <summary>
		/// Walks the cache calendar by calendar and turns each record under DOMAIN_CALENDARS_EVENT
		/// into a CalendarEvent, with DomainKey set to that calendar's key. An event filed under
		/// two calendars therefore comes out twice, once for each. Calendars with no event map are
		/// skipped.
		/// </summary>
		public List<CalendarEvent> ConvertDictionaryToEventCalenders(Dictionary<string, object> calendarConverted)
		{
			List<CalendarEvent> calenderEvents = new List<CalendarEvent>();
			if (calendarConverted == null)
			{
				ToolsHelper.SysLog.LogMessager.WriteInfo("Convert calendar failed,source is null.");
				return calenderEvents;
			}
			CalendarEvent ce;
			foreach (KeyValuePair<string, object> calendar in calendarConverted)
			{
				if (calendar.Value == null)
				{
					continue;
				}
				// Counts records that are not dictionaries, so at most three of them are logged
				// for each calendar; the count restarts for the next calendar.
				int typeTrueCount = 0;
				string DomainKey = calendar.Key;
				Dictionary<string, object> eventDicts = (Dictionary<string, object>)calendar.Value;
				if (!eventDicts.ContainsKey(DOMAIN_CALENDARS_EVENT))
				{
					continue;
				}
				Dictionary<string, object> eventItems = (Dictionary<string, object>)eventDicts[DOMAIN_CALENDARS_EVENT];
				if (eventItems == null || eventItems.Count == 0)
				{
					if (eventItems == null)
					{
						foreach (string key in eventDicts.Keys)
						{
							ToolsHelper.SysLog.LogMessager.WriteInfo("Calendar event key:" + key);
						}
					}
					continue;
				}
				foreach (KeyValuePair<string, object> item in eventItems)
				{
					ce = new CalendarEvent();
					ce.Key = item.Key;
					ce.DomainKey = DomainKey;
					Dictionary<string, object> items = new Dictionary<string, object>();
					if (item.Value != null && item.Value is Dictionary<string, object>)
					{
						items = (Dictionary<string, object>)item.Value;
						foreach (string itkey in items.Keys)
						{
							switch (itkey)
							{
							case CALENDARS_ENTITY_NAME:
								ce.RecordEntityName = (string)(items[itkey] ?? "");
								break;
							case "description":
								ce.Description = (string)(items[itkey] ?? "");
								break;
							case "url":
								ce.Url = (string)(items[itkey] ?? "");
								break;
							// The stored value is kept as TimeStarted_UTC, and the shown time adds
							// the device offset in seconds. For example, a stored 01:00 with an
							// offset of 28800 becomes 09:00. A null date falls back to the current
							// local time before the shift.
							case "start date":
								ce.TimeStarted = (DateTime)(items[itkey] ?? DateTime.Now);
								ce.TimeStarted_UTC = ce.TimeStarted;
								ce.TimeStarted = ce.TimeStarted.AddSeconds(devicePod.DeviceInfo.TimeZoneOffsetFromUTC);
								break;
							case "summary":
								ce.Summary = (string)(items[itkey] ?? "");
								break;
							case "location":
								ce.Location = (string)(items[itkey] ?? "");
								break;
							case "end date":
								ce.TimeEnded = (DateTime)(items[itkey] ?? DateTime.Now);
								ce.TimeEnded_UTC = ce.TimeEnded;
								ce.TimeEnded = ce.TimeEnded.AddSeconds(devicePod.DeviceInfo.TimeZoneOffsetFromUTC);
								break;
							// This entry lists the keys of the calendar records the event belongs
							// to, and each key is appended to CalendarBelong.
							case ITEM_CALENDAR_KEY:
							{
								List<object> CalendarItemList = (List<object>)items[itkey];
								if (CalendarItemList != null)
								{
									foreach (string calendarKey in CalendarItemList)
									{
										ce.CalendarBelong.Add(calendarKey);
									}
								}
								break;
							}
							// GetEventData filed alarm records under this entity-name key. Only
							// alarms whose Owner list contains this event's key are kept. A null
							// map moves on to the next field.
							case DOMAIN_CALENDARS_DISPLAYALARM:
							{
								Dictionary<string, object> aDict = (Dictionary<string, object>)items[itkey];
								if (aDict == null)
								{
									continue;
								}
								List<DisplayAlarm> alarms = ConvertDictionaryToAlarm(aDict);
								if (alarms != null)
								{
									ce.Alarms = alarms.FindAll((DisplayAlarm p) => p.Owner.Contains(item.Key));
								}
								break;
							}
							// A recurrence entry first sets Recurrence to an empty Recurrent, then
							// to the parsed one when the map is not null.
							case DOMAIN_CALENDARS_RECURRENCE:
							{
								ce.Recurrence = new Recurrent();
								Dictionary<string, object> recurrenceDict = (Dictionary<string, object>)items[itkey];
								if (recurrenceDict != null)
								{
									ce.Recurrence = ConvertDictionaryToRecurrent(recurrenceDict);
								}
								break;
							}
							}
						}
					}
					else if (item.Value != null && typeTrueCount < 3)
					{
						ToolsHelper.SysLog.LogMessager.WriteInfo("Convert calendar data error:" + item.Value.GetType().FullName);
						typeTrueCount++;
					}
					// The event is added even when its record was not a dictionary; in that case
					// only Key and DomainKey are set.
					calenderEvents.Add(ce);
				}
			}
			return calenderEvents;
		}

		/// <summary>
		/// Turns each event into a record map keyed by event key. Text fields are written only when
		/// non-empty, start and end dates are always written, and only the first CalendarBelong
		/// entry becomes the calendar list. With isEdit the event's own Key is used. Otherwise keys
		/// are numbered from "1" in list order and written back into each item's Key, so three new
		/// events become "1", "2" and "3".
		/// </summary>
		public Dictionary<string, object> ConvertCalendarEventToDictionary(List<CalendarEvent> calendarEvents, bool isEdit)
		{
			Dictionary<string, object> calendarConverted = new Dictionary<string, object>();
			int i = 0;
			foreach (CalendarEvent item in calendarEvents)
			{
				if (isSkip)
				{
					isSkip = false;
					break;
				}
				// The handler runs before the event is converted. A handler that sets isSkip
				// therefore stops the batch at the next event, and the current event stays in the
				// result.
				if (this.AddCalendarEvent != null)
				{
					this.AddCalendarEvent(item.Summary);
				}
				Dictionary<string, object> eventItems = new Dictionary<string, object>();
				if (!string.IsNullOrEmpty(item.Description))
				{
					eventItems.Add("description", item.Description);
				}
				if (!string.IsNullOrEmpty(item.Url))
				{
					eventItems.Add("url", item.Url);
				}
				// The shown times are local, so the device offset is taken off again to write UTC.
				eventItems.Add("start date", item.TimeStarted.AddSeconds(-devicePod.DeviceInfo.TimeZoneOffsetFromUTC));
				if (!string.IsNullOrEmpty(item.RecordEntityName))
				{
					eventItems.Add(CALENDARS_ENTITY_NAME, item.RecordEntityName);
				}
				if (!string.IsNullOrEmpty(item.Summary))
				{
					eventItems.Add("summary", item.Summary);
				}
				if (!string.IsNullOrEmpty(item.Location))
				{
					eventItems.Add("location", item.Location);
				}
				eventItems.Add("end date", item.TimeEnded.AddSeconds(-devicePod.DeviceInfo.TimeZoneOffsetFromUTC));
				if (item.CalendarBelong.Count > 0)
				{
					List<object> calendarlist = new List<object>();
					calendarlist.Add(item.CalendarBelong[0]);
					eventItems.Add(ITEM_CALENDAR_KEY, calendarlist);
				}
				if (item.Alarms.Count > 0)
				{
					Dictionary<string, object> alarmsDict = ConvertAlarmsToDictionary(item.Alarms);
					eventItems.Add(DOMAIN_CALENDARS_DISPLAYALARM, alarmsDict);
				}
				// A non-null Recurrence must hold at least one Owner, because
				// ConvertRecurrentToDictionary reads Owner[0].
				if (item.Recurrence != null)
				{
					Dictionary<string, object> RecurrentDict = ConvertRecurrentToDictionary(item.Recurrence);
					eventItems.Add(DOMAIN_CALENDARS_RECURRENCE, RecurrentDict);
				}
				if (isEdit)
				{
					calendarConverted.Add(item.Key, eventItems);
				}
				else
				{
					i++;
					item.Key = i.ToString();
					calendarConverted.Add(item.Key, eventItems);
				}
			}
			return calendarConverted;
		}

		/// <summary>
		/// Each entry becomes one DisplayAlarm keyed by its record key. An entry whose value is not
		/// a dictionary still yields an alarm with only Key set. triggerduration must be stored as
		/// a boxed long, or the unboxing cast throws.
		/// </summary>
		public List<DisplayAlarm> ConvertDictionaryToAlarm(Dictionary<string, object> dictConverted)
		{
			List<DisplayAlarm> alarmsList = new List<DisplayAlarm>();
			foreach (KeyValuePair<string, object> dict in dictConverted)
			{
				DisplayAlarm displayAlarm = new DisplayAlarm();
				displayAlarm.Key = dict.Key;
				Dictionary<string, object> items = new Dictionary<string, object>();
				if (dict.Value != null && dict.Value is Dictionary<string, object>)
				{
					items = (Dictionary<string, object>)dict.Value;
					foreach (string itkey in items.Keys)
					{
						switch (itkey)
						{
						case CALENDARS_ENTITY_NAME:
							displayAlarm.RecordEntityName = (string)(items[itkey] ?? "");
							break;
						case "description":
							displayAlarm.Description = (string)(items[itkey] ?? "");
							break;
						case "triggerduration":
							displayAlarm.TriggerDuration = (long)(items[itkey] ?? 0L);
							break;
						case ITEM_OWNER_KEY:
						{
							List<object> relateList = (List<object>)items[itkey];
							if (relateList != null)
							{
								foreach (string item in relateList)
								{
									displayAlarm.Owner.Add(item);
								}
							}
							break;
						}
						}
					}
				}
				alarmsList.Add(displayAlarm);
			}
			return alarmsList;
		}

		/// <summary>
		/// Reverses ConvertDictionaryToAlarm, except that a zero TriggerDuration and empty text
		/// fields are left out and only the first Owner is written. Duplicate alarm keys make
		/// Dictionary.Add throw.
		/// </summary>
		public Dictionary<string, object> ConvertAlarmsToDictionary(List<DisplayAlarm> alarms)
		{
			Dictionary<string, object> alarmsAll = new Dictionary<string, object>();
			foreach (DisplayAlarm item in alarms)
			{
				Dictionary<string, object> oneAlarm = new Dictionary<string, object>();
				if (!string.IsNullOrEmpty(item.RecordEntityName))
				{
					oneAlarm.Add(CALENDARS_ENTITY_NAME, item.RecordEntityName);
				}
				if (!string.IsNullOrEmpty(item.Description))
				{
					oneAlarm.Add("description", item.Description);
				}
				if (item.TriggerDuration != 0)
				{
					oneAlarm.Add("triggerduration", item.TriggerDuration);
				}
				if (item.Owner.Count > 0)
				{
					List<object> emailOwner = new List<object>();
					emailOwner.Add(item.Owner[0]);
					oneAlarm.Add(ITEM_OWNER_KEY, emailOwner);
				}
				alarmsAll.Add(item.Key, oneAlarm);
			}
			return alarmsAll;
		}

		/// <summary>
		/// Fields missing from the map keep Recurrent's defaults. A null until falls back to the
		/// current local time, and interval must be a boxed long for the cast to succeed.
		/// </summary>
		public Recurrent ConvertDictionaryToRecurrent(Dictionary<string, object> dictConverted)
		{
			Recurrent recurrent = new Recurrent();
			foreach (KeyValuePair<string, object> dict in dictConverted)
			{
				// There is one Recurrent for all entries, so with several entries the last key and
				// values win.
				recurrent.Key = dict.Key;
				Dictionary<string, object> items = new Dictionary<string, object>();
				if (dict.Value != null && dict.Value is Dictionary<string, object>)
				{
					items = (Dictionary<string, object>)dict.Value;
					foreach (string itkey in items.Keys)
					{
						switch (itkey)
						{
						case "frequency":
							recurrent.Frequency = (string)(items[itkey] ?? "");
							break;
						case ITEM_OWNER_KEY:
						{
							List<object> relateList = (List<object>)items[itkey];
							if (relateList != null)
							{
								foreach (string item in relateList)
								{
									recurrent.Owner.Add(item);
								}
							}
							break;
						}
						case "interval":
							recurrent.Interval = (long)(items[itkey] ?? 0L);
							break;
						case CALENDARS_ENTITY_NAME:
							recurrent.RecordEntityName = (string)(items[itkey] ?? "");
							break;
						case "until":
							recurrent.Until = (DateTime)(items[itkey] ?? DateTime.Now);
							break;
						}
					}
				}
			}
			return recurrent;
		}

		/// <summary>
		/// Builds {Key: {fields}} for one recurrence. until is always written, even if it was never
		/// set, and only Owner[0] is written, so Owner must not be empty.
		/// </summary>
		public Dictionary<string, object> ConvertRecurrentToDictionary(Recurrent recurrent)
		{
			Dictionary<string, object> formatRecurrentDict = new Dictionary<string, object>();
			Dictionary<string, object> itemsDict = new Dictionary<string, object>();
			if (!string.IsNullOrEmpty(recurrent.Frequency))
			{
				itemsDict.Add("frequency", recurrent.Frequency);
			}
			if (recurrent.Interval != 0)
			{
				itemsDict.Add("interval", recurrent.Interval);
			}
			if (!string.IsNullOrEmpty(recurrent.RecordEntityName))
			{
				itemsDict.Add(CALENDARS_ENTITY_NAME, recurrent.RecordEntityName);
			}
			itemsDict.Add("until", recurrent.Until);
			List<object> owners = new List<object>();
			owners.Add(recurrent.Owner[0]);
			itemsDict.Add(ITEM_OWNER_KEY, owners);
			formatRecurrentDict.Add(recurrent.Key, itemsDict);
			return formatRecurrentDict;
		}

		public bool OpenCalendarService()
		{
			mobieSyncInstence.ipod = _ipod;
			return mobieSyncInstence.OpenMobileSync(ServiceType.Calendars);
		}

		public void CloseCalendarService()
		{
			mobieSyncInstence.CloseMobileSync();
		}

		/// <summary>
		/// Reads calendars and events in one query session and returns them by slot: 0 holds the
		/// List&lt;CalendarDomainEvent&gt; and 1 holds the List&lt;CalendarEvent&gt;. If the
		/// session fails the result is empty. If event conversion throws, the result holds only
		/// slot 0.
		/// </summary>
		public Dictionary<int, object> GetCalendarDetails()
		{
			Dictionary<int, object> calendarDatas = new Dictionary<int, object>();
			ToolsHelper.SysLog.LogMessager.WriteInfo("GetCalendarDetails: Query calendar from service start.");
			if (AllCalendarsDic != null && AllCalendarsDic.Keys.Count > 0)
			{
				AllCalendarsDic.Clear();
			}
			List<object> calendarsDicList = null;
			try
			{
				calendarsDicList = mobieSyncInstence.StartQuerySession(ServiceParameter.CalendarsDomain);
			}
			catch (Exception e)
			{
				calendarsDicList = null;
				ToolsHelper.SysLog.LogMessager.WriteInfo("GetCalendarDetails: start query session exception: " + e.Message);
			}
			List<CalendarDomainEvent> calenderDomains = GetCalendarDomains(calendarsDicList);
			if (calendarsDicList != null && calenderDomains != null && AllCalendarsDic != null)
			{
				calendarDatas.Add(0, calenderDomains);
				ToolsHelper.SysLog.LogMessager.WriteInfo("GetCalendarDetails: Domains Count " + calenderDomains.Count);
				GetEventData();
				if (mobieSyncInstence.mobieSync.MobileSyncStatus)
				{
					mobieSyncInstence.EndSession(ServiceParameter.CalendarsDomain);
				}
				try
				{
					List<CalendarEvent> calenders = ConvertDictionaryToEventCalenders(AllCalendarsDic);
					if (calenders != null)
					{
						calendarDatas.Add(1, calenders);
						ToolsHelper.SysLog.LogMessager.WriteInfo("GetCalendarDetails: Event Count " + calenders.Count);
					}
				}
				catch (Exception e)
				{
					ToolsHelper.SysLog.LogMessager.WriteInfo("GetCalendarDetails: Convert calendar dictionary exception:" + e.Message);
				}
			}
			else
			{
				if (mobieSyncInstence.mobieSync.MobileSyncStatus)
				{
					mobieSyncInstence.EndSession(ServiceParameter.CalendarsDomain);
					mobieSyncInstence.CloseMobileSync();
				}
				ToolsHelper.SysLog.LogMessager.WriteInfo("GetCalendarDetails: Caldner StartQuerySession method return null.");
			}
			ToolsHelper.SysLog.LogMessager.WriteInfo("GetCalendarDetails: Query calendar from service end.");
			return calendarDatas;
		}

		/// <summary>
		/// Parses the first query reply into one CalendarDomainEvent per calendar record. Each
		/// record is also stored in AllCalendarsDic, wrapped under DOMAIN_CALENDAR, so GetEventData
		/// can later attach events to it. Returns null only when ReciveObj is null. An exception
		/// partway through is logged, and the calendars read up to that point are returned.
		/// </summary>
		private List<CalendarDomainEvent> GetCalendarDomains(List<object> ReciveObj)
		{
			List<CalendarDomainEvent> calenderDomains = null;
			if (ReciveObj != null)
			{
				calenderDomains = new List<CalendarDomainEvent>();
				Dictionary<string, object> keyValuePairs = mobieSyncInstence.GetDictionaryFromReply(ReciveObj);
				Dictionary<string, object> calendarValues = null;
				try
				{
					if (keyValuePairs != null)
					{
						foreach (KeyValuePair<string, object> item in keyValuePairs)
						{
							CalendarDomainEvent cde = new CalendarDomainEvent();
							cde.KeyID = item.Key;
							cde.KeyIndex = ConvertKeyIDToIndex(item.Key);
							if (item.Value is Dictionary<string, object>)
							{
								Dictionary<string, object> calendarData = item.Value as Dictionary<string, object>;
								if (calendarData.ContainsKey("colorComponents"))
								{
									cde.ColorComponents = (calendarData["colorComponents"] as List<object>);
								}
								if (calendarData.ContainsKey("title"))
								{
									cde.DomainName = ((calendarData["title"] != null) ? calendarData["title"].ToString() : "");
								}
								if (calendarData.ContainsKey(CALENDARS_ENTITY_NAME))
								{
									cde.RecordEntityName = ((calendarData[CALENDARS_ENTITY_NAME] != null) ? calendarData[CALENDARS_ENTITY_NAME].ToString() : "");
								}
								if (calendarData.ContainsKey("read only"))
								{
									// Convert.ToInt32 turns a boolean true into 1, and a null
									// value gives 0.
									cde.ReadOnly = ((calendarData["read only"] != null) ? Convert.ToInt32(calendarData["read only"]) : 0);
								}
							}
							calenderDomains.Add(cde);
							calendarValues = new Dictionary<string, object>();
							// The cast throws for a value that is not a dictionary, which ends the
							// loop through the catch below; a null value is stored as null.
							calendarValues[DOMAIN_CALENDAR] = (Dictionary<string, object>)item.Value;
							AllCalendarsDic[item.Key] = calendarValues;
						}
					}
				}
				catch (Exception ee)
				{
					ToolsHelper.SysLog.LogMessager.WriteInfo("Query calendar failed, message: " + ee.Message);
					ToolsHelper.SysLog.LogMessager.WriteInfo("Query calendar failed, StackTrace: " + ee.StackTrace);
				}
			}
			return calenderDomains;
		}

		/// <summary>
		/// Reads one batch of records from the open session and files it into AllCalendarsDic. With
		/// finish starting at 1 the loop runs at most twice. The break at the end stops after the
		/// first processed batch, and only an empty or unreadable batch allows one more read.
		/// GetCalendarDomains must fill AllCalendarsDic first, because events are filed only under
		/// calendars already there.
		/// </summary>
		private void GetEventData()
		{
			int finish = 1;
			do
			{
				List<object> collectionSetObj = mobieSyncInstence.SendMessageGetReply(mobieSyncInstence.mobieSync.SendMsg, ack: true);
				if (collectionSetObj == null)
				{
					ToolsHelper.SysLog.LogMessager.WriteInfo("Read caldner message return null.");
					break;
				}
				// A reply that starts with this marker carries no records, so reading stops.
				if (collectionSetObj[0].ToString().Trim() == "SDMessageDeviceReadyToReceiveChanges")
				{
					ToolsHelper.SysLog.LogMessager.WriteInfo("Quit query calender message reason:" + collectionSetObj[0].ToString().Trim());
					break;
				}
				Dictionary<string, object> keyValues = mobieSyncInstence.GetDictionaryFromReply(collectionSetObj);
				if (keyValues == null || keyValues.Count == 0)
				{
					ToolsHelper.SysLog.LogMessager.WriteInfo("get all details failed");
					continue;
				}
				foreach (KeyValuePair<string, object> item in keyValues)
				{
					if (item.Value == null)
					{
						continue;
					}
					Dictionary<string, object> values = (Dictionary<string, object>)item.Value;
					string entityName = null;
					if (values.ContainsKey(CALENDARS_ENTITY_NAME))
					{
						entityName = values[CALENDARS_ENTITY_NAME].ToString();
					}
					// The event record is copied under every listed calendar that is already in
					// the cache, into that calendar's map for this entity name, and the map is
					// created on first use. An event with no calendar list is dropped.
					if (entityName == DOMAIN_CALENDARS_EVENT)
					{
						List<object> relatedIDs = null;
						if (values.ContainsKey(ITEM_CALENDAR_KEY))
						{
							object calendar = values[ITEM_CALENDAR_KEY];
							if (calendar != null && calendar is List<object>)
							{
								relatedIDs = (List<object>)values[ITEM_CALENDAR_KEY];
							}
						}
						if (relatedIDs == null || relatedIDs.Count <= 0)
						{
							continue;
						}
						Dictionary<string, object> keyValuePairs = null;
						foreach (string calendarKey in relatedIDs)
						{
							if (!AllCalendarsDic.ContainsKey(calendarKey))
							{
								continue;
							}
							Dictionary<string, object> valueEvents = (Dictionary<string, object>)AllCalendarsDic[calendarKey];
							if (valueEvents.ContainsKey(entityName))
							{
								keyValuePairs = (Dictionary<string, object>)valueEvents[entityName];
							}
							else
							{
								keyValuePairs = new Dictionary<string, object>();
								valueEvents[entityName] = keyValuePairs;
							}
							keyValuePairs[item.Key] = keyValues[item.Key];
						}
					}
					else
					{
						// Any other record type, such as an alarm or a recurrence, is checked
						// against every cached event. It is stored inside each event named in its
						// owner list, under a map named by its entity name, which
						// ConvertDictionaryToEventCalenders later reads.
						foreach (string target in AllCalendarsDic.Keys)
						{
							if (!AllCalendarsDic.ContainsKey(target))
							{
								continue;
							}
							Dictionary<string, object> dics = (Dictionary<string, object>)AllCalendarsDic[target];
							Dictionary<string, object> events = null;
							try
							{
								if (dics.ContainsKey(DOMAIN_CALENDARS_EVENT))
								{
									events = (Dictionary<string, object>)dics[DOMAIN_CALENDARS_EVENT];
								}
							}
							catch (Exception)
							{
								events = null;
							}
							if (events == null)
							{
								continue;
							}
							List<string> listKeys = new List<string>();
							foreach (KeyValuePair<string, object> pair in events)
							{
								listKeys.Add(pair.Key);
							}
							foreach (string eventKey in listKeys)
							{
								Dictionary<string, object> Eventdics = null;
								if (events.ContainsKey(eventKey))
								{
									Eventdics = (Dictionary<string, object>)events[eventKey];
								}
								// A record is attached only to the events its owner list names.
								if (Eventdics == null || !(values.ContainsKey(ITEM_OWNER_KEY) && values[ITEM_OWNER_KEY] is List<object> owners && owners.Contains(eventKey)))
								{
									continue;
								}
								// A record already stored under the same key is overwritten, so
								// reading the same record again does not duplicate it.
								if (Eventdics.ContainsKey(entityName))
								{
									Dictionary<string, object> Alarmdic = (Dictionary<string, object>)Eventdics[entityName];
									if (!Alarmdic.ContainsKey(item.Key))
									{
										Alarmdic.Add(item.Key, keyValues[item.Key]);
									}
									else
									{
										Alarmdic[item.Key] = keyValues[item.Key];
									}
								}
								else
								{
									Dictionary<string, object> newAlarmDic = new Dictionary<string, object>();
									newAlarmDic.Add(item.Key, keyValues[item.Key]);
									Eventdics.Add(entityName, newAlarmDic);
								}
							}
							listKeys.Clear();
						}
					}
				}
				break;
			}
			while (finish-- > 0);
		}
	}
}
