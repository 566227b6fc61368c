/*
 * Copies the open SQLite database to a fixed backup file in the app's "backup" storage folder and
 * returns its full path.
 */
using selvaRex.Mobile.Lib.Services;
using SQLite;

namespace selvaRex.Mobile.Lib.Repositories;

public class UtilsRepository
{
    private readonly SQLiteAsyncConnection conn;


    public UtilsRepository(SQLiteAsyncConnection database)
    {
        conn = database;
        
    }

    public async Task<string> BackupDatabase()
    {
        var backupFolder = await StorageService.CreateFolder("backup");
        var backupName = "databkup.db3";

        var backupFullname = Path.Combine(backupFolder, backupName);

        try
        {
            // The previous backup of the same name is deleted first, so each call leaves only the
            // latest copy; exceptions reach the caller.
            await StorageService.DeleteFile("backup", backupName);
            await conn.BackupAsync(backupFullname, "main");

            return backupFullname;
        }
        catch (Exception x)
        {
            throw x;
        }

    }
}
