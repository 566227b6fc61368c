/*
 * Mutable schoolbag view state: chosen subject, optional id and one navigation object per
 * instance.
 */
namespace selvaRex.Mobile.Lib.Models;

public record SchoolbagState
{
    public Subject Matiere { get; set; } = default;

    public Guid? Id { get; set; }

    public PushNavigation Navigation { get; } = new ();
}
