/// <summary>
/// Lets an implementer block placement of a given pickup by returning true.
/// </summary>
public interface IPickupSelectionDelegate
{
	bool BlockPickupPlacement(ePickups lPickup);
}
