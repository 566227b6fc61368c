/*
 * Declares an empty class with a constructor that does nothing and holds no state.
 */
namespace selvaRex.Mobile.Lib.Repositories;

public  class Database
{
	public Database()
	{
	}
}
