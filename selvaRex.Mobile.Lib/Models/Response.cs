/*
 * Result wrappers: Response<T> carries a success flag plus either a value or an error message, and
 * Response carries only the flag and an optional message.
 */
namespace selvaRex.Mobile.Lib.Models;

public class Response<T>
{
    /// <summary>
    /// The private setters mean Ok and Message can only be set through the static factory methods.
    /// </summary>
    public bool Ok { get; private set; }
    public string? Message { get; private set; }

    /// <summary>
    /// Unlike Ok and Message, Value stays publicly settable after creation.
    /// </summary>
    public T? Value { get; set; }


    public static Response<T> ErrorResult(string message)
    {
        return new Response<T>() { Ok = false, Message = message };
    }

    public static Response<T> OkResult(T value)
    {
        return new Response<T>() { Ok = true, Value = value };
    }
}

/// <summary>
/// Being a record, two Response instances with the same Ok and Message compare equal.
/// </summary>
public record Response
{
    public bool Ok { get; private set; }
    public string? Message { get; private set; }


    public static Response ErrorResult(string message)
    {
        return new Response() { Ok = false, Message = message };
    }

    public static Response OkResult()
    {
        return new Response() { Ok = true };
    }
    public static Response Result(bool value)
    {
        return new Response() { Ok = value };
    }
    public static Response Result(bool value, string message)
    {
        return new Response() { Ok = value, Message = message };
    }
}
