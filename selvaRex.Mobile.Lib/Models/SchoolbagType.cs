/*
 * Describes a schoolbag category, built either empty or copied from a SchoolbagTypeDto. Its colors
 * are not stored; both are recomputed from Code each time they are read.
 */
using System.Text.Json.Serialization;

namespace selvaRex.Mobile.Lib.Models;

public record SchoolbagType
{
	public int Code { get; init; } = 0;
    public Language Name { get; init; }
    public string? Color { get; init; }
    public Color TextColor => Code.GetTextColor();
    /// <summary>
    /// The background is always computed for light brightness.
    /// </summary>
    public Color BGColor => Code.GetBackgroundColor(Extensions.Brightness.Light);
    public string? Icon { get; init; }

	public SchoolbagType() { }

    public SchoolbagType(SchoolbagTypeDto m)
    {
        Code = m.Code;
        Name = m.Name;
        Color = m.Color;
        Icon = m.Icon;
    }
}
