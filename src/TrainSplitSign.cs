using Jalnovio;

/// <summary>
/// Marker over the coupling the detach panel would split: the one behind the selected vehicle.
/// </summary>
public class TrainSplitSign : Singleton<TrainSplitSign>
{
    /// <summary>
    /// Moves the marker to the back joint of wagon. The marker is not parented to the train, so it
    /// survives the train being respawned.
    /// </summary>
    public void SetWaggon(RailVehicle wagon)
    {
        transform.position = wagon.JointBack.transform.position;
    }
}
