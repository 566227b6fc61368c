/*
 * Keeps a last-in-first-out history of URIs; Pop returns the latest pushed URI, or "/" when the
 * history is empty.
 */
namespace selvaRex.Mobile.Lib.Models;

public class PushNavigation
{
    readonly Stack<string> stack = new();

    public void Push(string uri)
    {
        stack.Push(uri);
    }
    public string Pop()
    {
        if (stack.Count == 0)
            return "/";
        return stack.Pop();
    }
    public void Clear()
    {
        stack.Clear();
    }
    public int Count => stack.Count;
}
