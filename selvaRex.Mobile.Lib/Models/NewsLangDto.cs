/*
 * Stores one language version of a news item as a News_Lang row. Rows link to their news item
 * through UId, and the Title column is indexed.
 */
using System;
using SQLite;

namespace selvaRex.Mobile.Lib.Models;

[Table("News_Lang")]
public record NewsLangDto
{
    [PrimaryKey]
    public Guid Id { get; init; }

    public Guid UId { get; init; }
    public LangEnum Lang { get; init; }


    [SQLite.Indexed]
    public string Title { get; set; }
    public string Description { get; set; }

    public string Author { get; set; }

    public NewsLangDto() { }
    /// <summary>
    /// The uid argument sets UId, which ties this language row to its news item.
    /// </summary>
    public NewsLangDto(NewsContent l, Guid uid) 
    {
        // Each construction creates a new random key, so building a row twice from the same
        // content gives two distinct rows.
        Id = Guid.NewGuid();
        UId = uid;
        Lang = l.Lang;
        Title = l.Title;
        Description = l.Description;
        Author = l.Author;
    }
}
