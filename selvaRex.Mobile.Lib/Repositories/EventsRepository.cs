/*
 * Keeps events in a local SQLite database and mirrors them into the device calendar through
 * ICalendarStore. Events live in the Event table, keyed by subscription, with one Event_Lang row
 * per language and shared Event_Type rows. Most public methods first await InitializeAsync, which
 * finds or creates two named calendars and caches them in fields. While those fields are null, the
 * steps that create or update calendar entries are skipped, but the database work still runs.
 * Write paths read the existing rows, merge the input into them, push each event to the calendar,
 * then upsert. A failed calendar call is caught per event, while a failure of the whole operation
 * becomes false or MessageProcessResult.Error.
 */
using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Lib.Models;
using Plugin.Maui.CalendarStore;
using Calendar = Plugin.Maui.CalendarStore.Calendar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using Microsoft.Maui.ApplicationModel;

namespace selvaRex.Mobile.Lib.Repositories
{
	public class EventsRepository
	{
		private readonly SQLiteAsyncConnection conn;
		private readonly IAppSettings settings;
		private readonly ICalendarStore calendarStore;
		/// <summary>
		/// Calendar named "Agenda &lt;ClientName&gt;", where the write methods put the entries
		/// mirrored from database events. It stays null until InitializeAsync finds it with
		/// calendar read permission granted.
		/// </summary>
		private Calendar? elvivelCalendar;
		/// <summary>
		/// Calendar named "Agenda &lt;Personal&gt;". Of the methods here, only UpdateEvent writes
		/// to it.
		/// </summary>
		private Calendar? personalCalendar;

		public EventsRepository(SQLiteAsyncConnection database, ICalendarStore calendarStore, IAppSettings settings)
		{
			conn = database;
			this.calendarStore = calendarStore;
			this.settings = settings;

		}

		/// <summary>
		/// Does work only while elvivelCalendar is null, so once it is cached every later call
		/// returns at once. If permission is not granted, nothing is cached and the next call tries
		/// again. Because the guard tests only elvivelCalendar, personalCalendar is not looked up
		/// again once elvivelCalendar is set. Any exception is swallowed and leaves whatever was
		/// already assigned.
		/// </summary>
		private async Task InitializeAsync()
		{
			if (elvivelCalendar == null)
			{
				try
				{
					var status = await Permissions.CheckStatusAsync<Permissions.CalendarRead>();
					if (status == PermissionStatus.Granted)
					{
						var calendars = await calendarStore.GetCalendars();
						// Calendars are matched by exact name. If several share the name,
						// FirstOrDefault takes the first one.
						elvivelCalendar = calendars.Where(x => x.Name == $"Agenda <{settings.ClientName}>").FirstOrDefault();
						if (elvivelCalendar == null)
						{
							// The result of CreateCalendar is not used. The list is fetched again
							// and searched by name so the cached object comes from the store.
							await calendarStore.CreateCalendar($"Agenda <{settings.ClientName}>", Styles.PrimaryBrush.Color);
							calendars = await calendarStore.GetCalendars();
							elvivelCalendar = calendars.Where(x => x.Name == $"Agenda <{settings.ClientName}>").FirstOrDefault();

						}
						calendars = await calendarStore.GetCalendars();
						personalCalendar = calendars.Where(x => x.Name == $"Agenda <Personal>").FirstOrDefault();
						if (personalCalendar == null)
						{
							await calendarStore.CreateCalendar($"Agenda <Personal>", Styles.SelectedColorBrush.Color);
							calendars = await calendarStore.GetCalendars();
							personalCalendar = calendars.Where(x => x.Name == $"Agenda <Personal>").FirstOrDefault();

						}

					}
				}
				catch (Exception)
				{ }
			}
		}
		/// <summary>
		/// Returns an empty string for an unknown id. Otherwise it clears the event's Unread flag
		/// as a side effect and builds the text from all of its language rows through Detail().
		/// </summary>
		public async Task<string> GetDetail(Guid id)
		{
			await InitializeAsync();
			var data = await conn.FindAsync<EventDto>(id);
			if (data == null)
			{
				return string.Empty;
			}
			if (data.Unread)
			{
				// The SQL changes only the stored row. The data object read above keeps Unread =
				// true.
				await conn.ExecuteAsync(@"UPDATE Event Set Unread = false WHERE Id = ? ", id);
			}
			var lst = await this.conn.QueryAsync<EventLangDto>(@"SELECT * FROM Event_Lang  WHERE EventId = ?", id);
			return lst.Detail();
		}

		/// <summary>
		/// Like GetDetail, it marks the event read in the database. The EventModel is built from
		/// the row read before that update, so its Unread still shows the earlier value. evtType is
		/// null when no Event_Type row matches data.Type.
		/// </summary>
		public async Task<EventModel?> Get(Guid id)
		{
			await InitializeAsync();
			var data = await conn.FindAsync<EventDto>(id);
			if (data == null)
			{
				return null;
			}
			if (data.Unread)
			{
				await conn.ExecuteAsync(@"UPDATE Event Set Unread = false WHERE Id = ? ", id);
			}
			var evtType = await conn.FindAsync<EventTypeDto>(data.Type);
			var details = await this.conn.QueryAsync<EventLangDto>(@"SELECT * FROM Event_Lang  WHERE EventId = ?", data.Id);
			return new EventModel(data, evtType, details);
		}

		public async Task<Dictionary<Guid, int>> UnreadsCount()
		{
			try
			{
				// The column aliases Sub and Count match the SubscriptionUnreads properties.
				// Subscriptions with no unread events get no entry rather than a zero.
				var list = await conn.QueryAsync<SubscriptionUnreads>("SELECT SubscriptionId Sub, COUNT(*) [Count] FROM Event WHERE  Unread = true GROUP BY SubscriptionId");
				return list.ToDictionary(x => x.Sub, y => y.Count);
			}
			catch (Exception)
			{
				return new Dictionary<Guid, int>();
			}
		}
		public async Task SynchronizeWithCalendar()
		{
		}
		/// <summary>
		/// Returns the subscription's database events whose StartTime, stored as ticks, lies
		/// between the earliest and latest given date inclusive, plus events from the other device
		/// calendars in that window. If dates are midnights of three days, the window ends at
		/// midnight of the last day, so events later that day fall outside it.
		/// </summary>
		public async Task<IEnumerable<EventInfo>> GetList(Guid sub, IEnumerable<DateTime> dates)
		{
			if (dates == null || !dates.Any())
			{
				return Enumerable.Empty<EventInfo>();
			}
			await InitializeAsync();
			var start = dates.Min();
			var end = dates.Max();
			var data = await this.conn.QueryAsync<EventDto>(@"SELECT * FROM Event WHERE SubscriptionId = ? AND  StartTime between ? and ? ORDER BY StartTime", sub, start.Ticks, end.Ticks);
			if (data == null)
			{
				return Enumerable.Empty<EventInfo>();
			}

			// All types and all language rows of the subscription are loaded, not only those in
			// the window, and then matched to each event in memory. SingleOrDefault throws if two
			// types share a code.
			var types = await this.conn.QueryAsync<EventTypeDto>(@"SELECT * FROM Event_Type");
			var langs = await this.conn.QueryAsync<EventLangDto>(@"SELECT l.* FROM Event_Lang l INNER JOIN Event e ON l.EventId = e.Id WHERE e.SubscriptionId = ?", sub);
			var events = new List<EventInfo>();
			events.AddRange(data.Select(x => new EventInfo(x,
				types.Where(i => i.Code == x.Type).SingleOrDefault(),
				langs.Where(i => i.EventId == x.Id))));

			// Leaves out the client calendar, whose entries the write methods create from these
			// same database rows. The personal calendar and any other device calendar are
			// included.
			var calendars = (await calendarStore.GetCalendars()).Where(x => x.Name != $"Agenda <{settings.ClientName}>");
			foreach (var calendar in calendars)
			{
				try
				{
					// Each calendar is read inside its own try, so one calendar that fails does
					// not drop the events of the others.
					var calEvents = await calendarStore.GetEvents(calendar.Id, start, end);
					if (calEvents != null && calEvents.Any())
					{
						foreach (var item in calEvents)
						{
							// A calendar event whose start and title match an entry already in the
							// list is not added a second time.
							if (!events.Any(x => x.StartTime == item.StartDate && x.Subject == item.Title))
							{
								// Calendar-only entries use the calendar event id as both Id and
								// UId, and their times are converted to local time.
								events.Add(new EventInfo
								{
									Id = item.Id,
									UId = item.Id,
									Subject = item.Title,
									Description = item.Description,
									StartTime = item.StartDate.ToLocalTime().DateTime,
									EndTime = item.EndDate.ToLocalTime().DateTime,
									IsAllDay = item.IsAllDay,
									IsReadonly = false,
								});
							}
						}
					}
				}
				catch (Exception)
				{

				}
			}

			return events;
		}

		/// <summary>
		/// Writes only to the personal calendar and never to the database. An empty e.Id creates an
		/// entry and stores the new id back into e. Any other id updates the existing entry.
		/// Returns false when there is no personal calendar or the calendar call throws.
		/// </summary>
		public async Task<bool> UpdateEvent(Guid sub, EventData e)
		{
			await InitializeAsync();
			try
			{
				if (personalCalendar != null)
				{
					if (string.IsNullOrEmpty(e.Id))
					{
						try
						{
							e.Id = await calendarStore.CreateEvent(personalCalendar.Id, e.Title, e.Description, string.Empty,
							e.StartTime, e.EndTime, e.IsAllDay);
						}
						catch (Exception)
						{
							System.Diagnostics.Debugger.Break();
							return false;
						}
					}
					else
					{
						try
						{
							await calendarStore.UpdateEvent(e.Id, e.Title, e.Description, string.Empty,
								e.StartTime, e.EndTime, e.IsAllDay);
						}
						catch (Exception)
						{
							System.Diagnostics.Debugger.Break();
							return false;
						}
					}
					return true;
				}

				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}
		/// <summary>
		/// Null or empty input returns true without touching anything. Events whose calendar entry
		/// cannot be created are still inserted, with no CalendarEventId.
		/// </summary>
		public async Task<bool> AddPersonalEvents(Guid sub, IEnumerable<EventInfo> events)
		{
			if (events.IsNullOrEmpty())
			{
				return true;
			}
			await InitializeAsync();
			var dto = events.Select(x => new EventDto(sub, x)).ToList();
			var dtoL = events.Select(x => new EventLangDto(x));
			try
			{
				if (elvivelCalendar != null)
				{
					foreach (var item in dto)
					{
						// Single throws when two input events share a UId. The outer catch then
						// returns false before any insert.
						var evtInfo = events.Where(x => x.UId == item.UId).Single();
						try
						{
							item.CalendarEventId = await calendarStore.CreateEvent(elvivelCalendar.Id, evtInfo.Subject, evtInfo.Description, string.Empty,
							item.StartTime, item.EndTime, item.IsAllDay);
						}
						catch (Exception)
						{
							System.Diagnostics.Debugger.Break();
						}
					}
				}
				// The true argument makes InsertAllAsync run each batch in a transaction. dtoL is
				// a lazy query, so its rows are built only at this point.
				await conn.InsertAllAsync(dto, true);
				await conn.InsertAllAsync(dtoL, true);


				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Loads the stored rows whose Id is in the distinct input UIds. The input events are used
		/// to change those rows and their calendar entries, and the rows are then written back.
		/// Input with no stored row is ignored.
		/// </summary>
		public async Task<bool> UpdatePersonalEvents(IEnumerable<EventInfo> events)
		{
			if (events.IsNullOrEmpty())
			{
				return true;
			}
			await InitializeAsync();
			try
			{
				var uIdList = events.Select(x => x.UId).Distinct().Cast<object>().ToArray();
				// Builds one placeholder per distinct UId. Three events with two distinct UIds
				// give "?,?" and two arguments.
				var ids = string.Join(",", uIdList.Select(_ => "?"));
				var dto = await this.conn.QueryAsync<EventDto>(@$"SELECT * FROM Event WHERE Id IN ({ids})", uIdList);
				var dtoL = await this.conn.QueryAsync<EventLangDto>(@$"SELECT * FROM Event_Lang WHERE EventId IN ({ids})", uIdList);
				foreach (var x in dto)
				{
					x.Update(events.Where(i => i.UId == x.Id.ToString()).Single());
					if (elvivelCalendar != null)
					{
						var evtInfo = events.Where(y => y.UId == x.UId).Single();
						// Creates a calendar entry for rows that have none yet, and updates the
						// entry otherwise. A failure leaves CalendarEventId as it was.
						if (string.IsNullOrEmpty(x.CalendarEventId))
						{
							try
							{
								x.CalendarEventId = await calendarStore.CreateEvent(elvivelCalendar.Id, evtInfo.Subject, evtInfo.Description, string.Empty,
								x.StartTime, x.EndTime, x.IsAllDay);
							}
							catch (Exception)
							{
								System.Diagnostics.Debugger.Break();
							}
						}
						else
						{
							try
							{
								await calendarStore.UpdateEvent(x.CalendarEventId, evtInfo.Subject, evtInfo.Description, string.Empty,
								x.StartTime, x.EndTime, x.IsAllDay);
							}
							catch (Exception)
							{
								System.Diagnostics.Debugger.Break();
							}
						}

					}
				}
				dtoL.ForEach(x =>
				{
					x.Update(events.Where(i => i.UId == x.EventId.ToString()).Single());
				});
				// Rows are updated one at a time without a transaction. If a write throws, the
				// rows already written stay changed and the method returns false.
				foreach (var x in dto)
				{
					await conn.UpdateAsync(x);
				}
				foreach (var x in dtoL)
				{
					await conn.UpdateAsync(x);
				}

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
		/// <summary>
		/// The stored calendar ids are read before the rows are deleted, because they cannot be
		/// read afterwards. This query sits outside the try, so its errors reach the caller.
		/// </summary>
		public async Task<bool> RemovePersonalEvents(IEnumerable<Models.EventInfo> events)
		{
			if (events.IsNullOrEmpty())
			{
				return true;
			}
			await InitializeAsync();

			var uIdList = events.Select(x => x.UId).Distinct().Cast<object>().ToArray();
			var ids = string.Join(",", uIdList.Select(_ => "?"));
			var evtIds = await this.conn.QueryScalarsAsync<string>(@$"SELECT DISTINCT CalendarEventId FROM Event WHERE Id IN ({ids}) AND CalendarEventId IS NOT NULL", uIdList);

			try
			{
				await conn.ExecuteAsync(@$"DELETE FROM Event WHERE Id IN ({ids})", uIdList);
				await conn.ExecuteAsync(@$"DELETE FROM Event_Lang WHERE EventId IN ({ids})", uIdList);

				// Deletes from the device calendar both the input Ids and the stored
				// CalendarEventIds. Each failure is caught, so the remaining ids are still tried.
				foreach (var item in events.Select(x => x.Id).Concat(evtIds))
				{
					try
					{
						await calendarStore.DeleteEvent(item);
					}
					catch (Exception)
					{
						System.Diagnostics.Debugger.Break();
					}
				}
				return true;
			}
			catch (Exception)
			{

				return false;
			}
		}

		/// <summary>
		/// Removes only the subscription's rows that have IsReadonly = true, together with their
		/// language rows and calendar entries. Returns Zero on success and Error if a database step
		/// fails.
		/// </summary>
		public async Task<MessageProcessResult> DeleteAll(Guid sub)
		{
			await InitializeAsync();
			var evtIds = await this.conn.QueryScalarsAsync<string>(@"SELECT DISTINCT CalendarEventId FROM Event WHERE SubscriptionId = ? AND CalendarEventId IS NOT NULL AND IsReadonly = true", sub);
			try
			{
				// Language rows go first because the subquery finds them through the Event rows.
				// Deleting the events first would leave those language rows behind.
				await conn.ExecuteAsync(@"DELETE FROM  Event_Lang 
                                        WHERE EventId in (
	                                        SELECT e.Id 
	                                        From Event e inner join 
		                                         Event_Lang l on e.Id = l.EventId 
	                                        WHERE e.SubscriptionId = ? And e.IsReadonly = true)",
			sub);
				await conn.ExecuteAsync(@"DELETE FROM Event Where SubscriptionId = ? And IsReadonly = true", sub);

				if (evtIds.Any())
				{
					foreach (var item in evtIds)
					{
						try
						{
							await calendarStore.DeleteEvent(item);

						}
						catch (Exception)
						{
							System.Diagnostics.Debugger.Break();
						}
					}
				}
				return Models.MessageProcessResult.Zero;
			}
			catch (Exception)
			{
				System.Diagnostics.Debugger.Break();
				return Models.MessageProcessResult.Error;
			}
		}

		/// <summary>
		/// Reads the calendar ids and the Unread flag before deleting. Returns Changes(-1) when the
		/// removed event was unread, so the result reports one fewer unread event.
		/// </summary>
		public async Task<MessageProcessResult> Delete(Guid sub, Guid uid)
		{
			await InitializeAsync();
			var evtIds = await this.conn.QueryScalarsAsync<string>(@"SELECT DISTINCT CalendarEventId FROM Event WHERE SubscriptionId = ? AND CalendarEventId IS NOT NULL AND UId = ?",
			sub, uid);
			try
			{
				var unread = await conn.ExecuteScalarAsync<bool>("select unread from Event Where SubscriptionId = ?  And UId = ?", sub, uid);
				await conn.ExecuteAsync(@"DELETE FROM  Event_Lang 
                                        WHERE EventId in (
	                                        SELECT e.Id 
	                                        From Event e inner join 
		                                         Event_Lang l on e.Id = l.EventId 
	                                        WHERE e.SubscriptionId = ? And e.UId = ?
                                        )",
		sub, uid);
				await conn.ExecuteAsync(@"DELETE FROM Event Where SubscriptionId = ? And UId = ?", sub, uid);

				if (evtIds.Any())
				{
					foreach (var item in evtIds)
					{
						try
						{
							await calendarStore.DeleteEvent(item);
						}
						catch (Exception)
						{
							System.Diagnostics.Debugger.Break();
						}
					}
				}
				return unread ? Models.MessageProcessResult.Changes(-1) : Models.MessageProcessResult.NoChanges;
			}
			catch (Exception)
			{
				System.Diagnostics.Debugger.Break();
				return Models.MessageProcessResult.Error;
			}
		}
		public async Task<MessageProcessResult> Update(Guid sub, Models.Event evt)
		{
			await InitializeAsync();
			try
			{
				// Reads the current calendar id first so an existing calendar entry is updated
				// instead of a second one being created.
				var evtId = await conn.ExecuteScalarAsync<string>(
					@"SELECT DISTINCT CalendarEventId FROM Event WHERE SubscriptionId = ? AND CalendarEventId IS NOT NULL AND UId = ?", sub, evt.UId);
				var unreads = 0;
				if (evt.Type != null)
				{
					EventTypeDto evtType = new(evt.Type);
					await conn.InsertOrReplaceAsync(evtType);
				}
				var events = new List<EventDto>();
				var langs = new List<EventLangDto>();
				events.AddRange(await conn.QueryAsync<EventDto>(
					@"SELECT * FROM Event WHERE SubscriptionId = ? AND UId = ?", sub, evt.UId));
				langs.AddRange(await conn.QueryAsync<EventLangDto>(
					@"SELECT l.* FROM Event_Lang l INNER JOIN Event e ON l.EventId=e.Id  WHERE  e.SubscriptionId = ? AND e.UId = ?", sub, evt.UId));

				// A new event counts as unread unless Unread is exactly false. Unread = true gives
				// unreads = 1, and only that leads to Changes(1).
				var eDto = events.Where(x => x.UId == evt.UId).SingleOrDefault();
				if (eDto == null)
				{
					unreads += evt.Unread != false ? 1 : 0;
					eDto = new EventDto(sub, evt);
					events.Add(eDto);
					// Add languages
					foreach (var l in Language.AllLanguages().Where(x => Language.HasLanguage(x, evt.Subject!, evt.Description!, evt.Detail!)))
					{
						langs.Add(new EventLangDto()
						{
							Id = Guid.NewGuid(),
							EventId = eDto.Id,
							Lang = l,
							Subject = evt.Subject?[l],
							Description = evt.Description?[l],
							Detail = evt.Detail?[l],
						});

					}
				}
				else
				{
					eDto.Update(evt);
					// Language rows are added or refreshed only for languages present in the
					// input. Existing rows for languages now missing are kept unchanged.
					foreach (var l in Language.AllLanguages().Where(x => Language.HasLanguage(x, evt.Subject!, evt.Description!, evt.Detail!)))
					{
						var lDto = langs.Where(x => x.EventId == eDto.Id && x.Lang == l).SingleOrDefault();
						if (lDto == null)
						{
							langs.Add(new EventLangDto()
							{
								Id = Guid.NewGuid(),
								EventId = eDto.Id,
								Lang = l,
								Subject = evt.Subject?[l],
								Description = evt.Description?[l],
								Detail = evt.Detail?[l],
							});
						}
						else
						{
							lDto.Subject = evt.Subject?[l];
							lDto.Description = evt.Description?[l];
							lDto.Detail = evt.Detail?[l];
						}
					}
				}
				// If the create call throws, evtId stays empty. If the update call throws, evtId
				// keeps the old id.
				if (elvivelCalendar != null)
				{
					if (string.IsNullOrEmpty(evtId))
					{
						try
						{
							evtId = await calendarStore.CreateEvent(elvivelCalendar.Id, evt.Subject!.Value, evt.Description?.Value ?? string.Empty, string.Empty,
							evt.StartTime, evt.EndTime, evt.IsAllDay);
						}
						catch (Exception)
						{
							System.Diagnostics.Debugger.Break();
						}
					}
					else
					{
						try
						{
							await calendarStore.UpdateEvent(evtId, evt.Subject!.Value, evt.Description?.Value ?? string.Empty, string.Empty,
								evt.StartTime, evt.EndTime, evt.IsAllDay);
						}
						catch (Exception)
						{
							System.Diagnostics.Debugger.Break();
						}
					}
				}
				// Every loaded or new row gets the same evtId before it is upserted, so a failed
				// create stores an empty CalendarEventId.
				foreach (var x in events)
				{ x.CalendarEventId = evtId; await conn.InsertOrReplaceAsync(x); }
				foreach (var x in langs)
					await conn.InsertOrReplaceAsync(x);
				return unreads > 0 ? Models.MessageProcessResult.Changes(unreads) : Models.MessageProcessResult.NoChanges;
			}
			catch (Exception)
			{
				return Models.MessageProcessResult.Error;
			}
		}
		/// <summary>
		/// Batch form of the single Update. Types are upserted first, existing rows are loaded in
		/// one query, the rows are merged and written to the calendar, and then everything is
		/// upserted. After that the rows in deleteItems are deleted. It reports only true or false,
		/// not unread counts.
		/// </summary>
		public async Task<bool> Update(Guid sub, IEnumerable<Models.Event>? updateItems, IEnumerable<Guid>? deleteItems)
		{
			await InitializeAsync();
			try
			{
				if (updateItems != null && updateItems.Any())
				{
					// EventTypeEqualityComparer sets which types count as duplicates, so each type
					// is upserted once.
					var types = updateItems.Select(x => x.Type).Distinct(new EventTypeEqualityComparer());
					if (types.IsNotNullOrEmpty())
					{
						var dtos = types.Select(x => new EventTypeDto(x));
						foreach (var dto in dtos)
						{
							await conn.InsertOrReplaceAsync(dto);
						}
					}
					var uIdList = updateItems.Select(x => x.UId).Distinct().Cast<object>().ToArray();
					var uIds = string.Join(",", uIdList.Select(_ => "?"));
					// The argument order follows the placeholders: sub comes first, then each UId.
					// For two UIds the arguments are [sub, u1, u2] for "SubscriptionId = ? AND UId
					// IN (?,?)".
					var queryArgs = new object[] { sub }.Concat(uIdList).ToArray();
					var events = new List<EventDto>();
					events.AddRange(await conn.QueryAsync<EventDto>(@$"SELECT * FROM Event WHERE SubscriptionId = ? AND UId IN ({uIds})", queryArgs));
					var langs = new List<EventLangDto>();
					langs.AddRange(await conn.QueryAsync<EventLangDto>(@$"SELECT l.* FROM Event_Lang l INNER JOIN Event e ON l.EventId=e.Id  WHERE  e.SubscriptionId = ? AND e.UId IN ({uIds})", queryArgs));
					foreach (var i in updateItems)
					{
						var eDto = events.Where(x => x.UId == i.UId).SingleOrDefault();
						if (eDto == null)
						{
							eDto = new EventDto(sub, i);
							if (elvivelCalendar != null)
							{
								try
								{
									// For a new event the calendar entry is created before the row
									// is added. If creation fails, the row is still saved without
									// a calendar id.
									eDto.CalendarEventId = await calendarStore.CreateEvent(elvivelCalendar.Id, i.Subject?.Value, i.Description?.Value ?? string.Empty, string.Empty,
									i.StartTime, i.EndTime, i.IsAllDay);
								}
								catch (Exception)
								{
									System.Diagnostics.Debugger.Break();
								}
							}
							events.Add(eDto);
							foreach (var l in Language.AllLanguages().Where(x => Language.HasLanguage(x, i.Subject!, i.Description!, i.Detail!)))
							{
								langs.Add(new EventLangDto()
								{
									Id = System.Guid.NewGuid(),
									EventId = eDto.Id,
									Lang = l,
									Subject = i.Subject?[l],
									Description = i.Description?[l],
									Detail = i.Detail?[l],
								});
							}
						}
						else
						{
							if (elvivelCalendar != null)
							{
								try
								{
									// A stored row with no calendar id gets a new entry, so rows
									// saved without one earlier are linked on a later update.
									if (!string.IsNullOrEmpty(eDto.CalendarEventId))
									{
										await calendarStore.UpdateEvent(eDto.CalendarEventId, i.Subject?.Value, i.Description?.Value ?? string.Empty, string.Empty,
										i.StartTime, i.EndTime, i.IsAllDay);
									}
									else
									{
										eDto.CalendarEventId = await calendarStore.CreateEvent(elvivelCalendar.Id, i.Subject?.Value, i.Description?.Value ?? string.Empty, string.Empty,
										i.StartTime, i.EndTime, i.IsAllDay);
									}
								}
								catch (Exception)
								{
									System.Diagnostics.Debugger.Break();
								}
							}

							eDto.Update(i);
							foreach (var l in Language.AllLanguages().Where(x => Language.HasLanguage(x, i.Subject!, i.Description!, i.Detail!)))
							{
								var lDto = langs.Where(x => x.EventId == eDto.Id && x.Lang == l).SingleOrDefault();
								if (lDto == null)
								{
									langs.Add(new EventLangDto()
									{
										Id = System.Guid.NewGuid(),
										EventId = eDto.Id,
										Lang = l,
										Subject = i.Subject?[l],
										Description = i.Description?[l],
										Detail = i.Detail?[l],
									});
								}
								else
								{
									lDto.Subject = i.Subject?[l];
									lDto.Description = i.Description?[l];
									lDto.Detail = i.Detail?[l];
								}
							}
						}
					}
					foreach (var x in events)
						await conn.InsertOrReplaceAsync(x);
					foreach (var x in langs)
						await conn.InsertOrReplaceAsync(x);
				}
				if (deleteItems != null && deleteItems.Any())
				{
					// Guids are turned into strings to be compared with the UId column. These
					// deletes do not filter by sub and do not touch the device calendar.
					var deleteIds = deleteItems.Select(x => (object)x.ToString()).ToArray();
					var uIds = string.Join(",", deleteIds.Select(_ => "?"));
					await conn.ExecuteAsync(@$"DELETE FROM Event WHERE UId IN ({uIds})", deleteIds);
					await conn.ExecuteAsync(@$"DELETE FROM Event_Lang WHERE UId IN ({uIds})", deleteIds);
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
