/*
 * Wraps a circular record, passed to the base constructor, together with its prepared HTML
 * content, which cannot be changed afterwards.
 */
using selvaRex.Mobile.Lib.Services;
using HtmlAgilityPack;

namespace selvaRex.Mobile.Lib.Models;

public class CircularModel : CircularDto
{
    public CircularModel(CircularDto c, string content):base(c)
    {
        Content = content;
    }

    public string Content { get; }
}
