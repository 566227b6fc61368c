namespace selvaRex.Mobile.Lib;

public class QueryParams
{
    private Dictionary<string, object> parameters = new Dictionary<string, object>();

    private QueryParams() { }

    /// <summary>
    /// Sole entry point, as the constructor is private; chain Add for further entries.
    /// </summary>
    public static QueryParams Set(string name, object value)
        => new QueryParams() { parameters = { [name] = value } };

    public QueryParams Add(string name, object value)
    {
        // A repeated name overwrites its earlier value instead of throwing.
        parameters[name] = value;
        return this;
    }
}
