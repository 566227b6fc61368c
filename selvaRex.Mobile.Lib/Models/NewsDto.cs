/*
 * Stores one news item as a row of the News table, keyed by its UId. The date column is indexed,
 * and the category is reduced to its numeric code.
 */
using System;
using SQLite;

namespace selvaRex.Mobile.Lib.Models;
[Table("News")]
public record NewsDto
{
    [PrimaryKey]
    public Guid UId { get; init; }
    public int Category { get; set; }
    [Indexed]
    public DateTime Date { get; set; }
    public string Url { get; set; }
    public NewsDto() { }

    public NewsDto(News data) 
    {
        UId = data.UId;
        // A news item without a category gets code 0.
        Category = data.Category?.Code ?? default;
        Date = data.Date;
        Url = data.Url;
    }

}
