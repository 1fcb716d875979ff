/// <summary>
/// A wagon of a squad; its data asset gives the brake force and the drag factors.
/// </summary>
public class TrainWagonPseudoPhysic : RailVehicle
{
    public WagonObject data;

    public void LoadDataFromSO(WagonObject inData)
    {
        data = inData;
    }
}
