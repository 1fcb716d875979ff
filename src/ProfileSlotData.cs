/// <summary>
/// Slot entry held by GameController.currentSlot; the slot itself is the folder Profiles keeps
/// per profileID.
/// </summary>
[System.Serializable]
public class ProfileSlotData
{
}
