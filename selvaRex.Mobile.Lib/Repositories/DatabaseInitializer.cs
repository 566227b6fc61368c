/*
 * Creates every local table at startup through extension helpers. When the sqlite-net create call
 * throws a SQLiteException, the helpers drop the table and create it fresh, so a schema that
 * cannot be migrated loses its rows instead of stopping startup. The multi-type helpers first try
 * the batch create and, if it fails, create each type on its own with the same fallback, filling a
 * CreateTablesResult by hand. DropAllTables removes every non-internal table listed in
 * sqlite_schema.
 */
using selvaRex.Mobile.Lib.Models;
namespace selvaRex.Mobile.Lib.Repositories;

public static class DatabaseInitializer
{
    /// <summary>
    /// The calls run one after another. An exception other than SQLiteException, or a failed
    /// recreate, stops the remaining tables and RunStartScripts.
    /// </summary>
    public static async Task Initialize(SQLiteAsyncConnection database)
    {
        await database.TryCreateTablesAsync<NewsCategoryDto, NewsDto, NewsLangDto, NewsSubDto>();

        await database.TryCreateTablesAsync<AbsenceDto, RetardDto>();
        await database.TryCreateTableAsync<CircularDto>();
        await database.TryCreateTableAsync<EDTDto>();
        await database.TryCreateTablesAsync<EventTypeDto, EventDto, EventLangDto>();
        await database.TryCreateTablesAsync<PaymentSummaryDto, PaymentPeriodeDto, PaymentHistoryDto>();
        await database.TryCreateTableAsync<LinksDto>();
        await database.TryCreateTableAsync<DocumentRequestTypeDto>();
        await database.TryCreateTablesAsync<MessageUserDto, MessageInboxDto, MessageOutboxDto,
                                            MessageInboxAttachmentDto, MessageOutboxAttachmentDto>();
        await database.TryCreateTablesAsync<MessageReregistrationDto, MessageAppointmentDto, 
                                            MessageDocumentRequestDto, StudentReregistrationDto>();
        await database.TryCreateTablesAsync<NoteDto, NotePeriodeDto, NoteExamenDto, NoteControleDto, NoteMatiereDto>();
        await database.TryCreateTablesAsync<NoticeDto, NoticeCategoryDto>();
        await database.TryCreateTableAsync<ParamsDto>();
        await database.TryCreateTablesAsync<MatiereDto, PeriodeDto, SchoolbagDto, SchoolbagTypeDto, SchoolbagCategoryDto>();
        await database.TryCreateTableAsync<SchoolbagDocumentDto>();
        await database.TryCreateTablesAsync<SubscriptionDto, StudentDto, TeacherDto>();
		await database.TryCreateTablesAsync<SubscriptionExtraDataDto, ChildExtraDataDto, TeacherExtraDataDto>();
		await database.TryCreateTablesAsync<TeacherMatiereDto, FeatureDto>();
        await database.TryCreateTablesAsync<TextbookDto, TextbookTypeDto, TextbookDocumentDto, TextbookDocumentSchoolbagDto>();
        await database.TryCreateTableAsync<TranscriptDto>();
        await RunStartScripts(database);
    }

    /// <summary>
    /// The body has no statements, so this completes at once after all tables are created.
    /// </summary>
    static async Task RunStartScripts(SQLiteAsyncConnection database)
    {
    }
    public static async Task DropAllTables(SQLiteAsyncConnection database)
    {
        try
        {
            // Names starting with sqlite_ are internal tables that SQLite manages itself, so they
            // are left out.
            const string query = @"SELECT  name
                        FROM  sqlite_schema
                        WHERE type ='table' AND name NOT LIKE 'sqlite_%'";

            var names = await database.QueryScalarsAsync<string>(query);

            // Each drop is awaited in turn; a failure is rethrown unchanged and leaves the
            // remaining tables in place.
            foreach (var name in names)
            {
                await database.ExecuteAsync("DROP TABLE " + name);
            }
        }
        catch (Exception)
        {

            throw;
        }

    }
	/// <summary>
	/// CreateTableAsync creates a missing table or adds new columns to an existing one. A
	/// SQLiteException leads to a drop and recreate, which discards that table's rows, and a second
	/// failure propagates to the caller.
	/// </summary>
	private static async Task<CreateTableResult> TryCreateTableAsync<T>(this SQLiteAsyncConnection database) where T : new()
	{
		CreateTableResult result;
		try
		{
			result = await database.CreateTableAsync<T>().ConfigureAwait(false);
		}
		catch (SQLiteException ex)
		{
			await database.DropTableAsync<T>().ConfigureAwait(false);
			result = await database.CreateTableAsync<T>().ConfigureAwait(false);
		}
		return result;
	}
	/// <summary>
	/// If the batch throws, each table is created again on its own. A table the batch already made
	/// simply returns from CreateTableAsync, and only a failing one is dropped and rebuilt.
	/// </summary>
	private static async Task<CreateTablesResult> TryCreateTablesAsync<T, T2>(this SQLiteAsyncConnection database) where T : new() where T2 : new()
	{
		CreateTablesResult result;
		try
		{
			result = await database.CreateTablesAsync<T, T2>().ConfigureAwait(false);
		}
		catch (SQLiteException ex)
		{
			// The new result starts with an empty Results dictionary, which the indexer
			// assignments fill, one entry per type.
			result = new CreateTablesResult();

            result.Results[typeof(T)]= await TryCreateTableAsync<T>(database);
            result.Results[typeof(T2)] = await TryCreateTableAsync<T2>(database);
		}
		return result;
	}
	/// <summary>
	/// Same batch-then-per-table fallback, for three types.
	/// </summary>
	private static async Task<CreateTablesResult> TryCreateTablesAsync<T, T2, T3>(this SQLiteAsyncConnection database) where T : new() where T2 : new() where T3 : new()
	{
		CreateTablesResult result;
		try
		{
			result = await database.CreateTablesAsync<T, T2, T3>().ConfigureAwait(false);
		}
		catch (SQLiteException ex)
		{
			result = new CreateTablesResult();
			result.Results[typeof(T)] = await TryCreateTableAsync<T>(database);
			result.Results[typeof(T2)] = await TryCreateTableAsync<T2>(database);
			result.Results[typeof(T3)] = await TryCreateTableAsync<T3>(database);
		}
		return result;
	}
	/// <summary>
	/// Same batch-then-per-table fallback, for four types.
	/// </summary>
	private static async Task<CreateTablesResult> TryCreateTablesAsync<T, T2, T3, T4>(this SQLiteAsyncConnection database) where T : new() where T2 : new() where T3 : new() where T4 : new()
	{
		CreateTablesResult result;
		try
		{
			result = await database.CreateTablesAsync<T, T2, T3, T4>().ConfigureAwait(false);
		}
		catch (SQLiteException ex)
		{
			result = new CreateTablesResult();
			result.Results[typeof(T)] = await TryCreateTableAsync<T>(database);
			result.Results[typeof(T2)] = await TryCreateTableAsync<T2>(database);
			result.Results[typeof(T3)] = await TryCreateTableAsync<T3>(database);
			result.Results[typeof(T4)] = await TryCreateTableAsync<T4>(database);
		}
		return result;
	}
	/// <summary>
	/// Same batch-then-per-table fallback, for five types.
	/// </summary>
	private static async Task<CreateTablesResult> TryCreateTablesAsync<T, T2, T3, T4, T5>(this SQLiteAsyncConnection database) where T : new() where T2 : new() where T3 : new() where T4 : new() where T5 : new()
	{
		CreateTablesResult result;
		try
		{
			result = await database.CreateTablesAsync<T, T2, T3, T4, T5>().ConfigureAwait(false);
		}
		catch (SQLiteException ex)
		{
			result = new CreateTablesResult();
			result.Results[typeof(T)] = await TryCreateTableAsync<T>(database);
			result.Results[typeof(T2)] = await TryCreateTableAsync<T2>(database);
			result.Results[typeof(T3)] = await TryCreateTableAsync<T3>(database);
			result.Results[typeof(T4)] = await TryCreateTableAsync<T4>(database);
			result.Results[typeof(T5)] = await TryCreateTableAsync<T5>(database);
		}
		return result;
	}

}
