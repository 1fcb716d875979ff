using UnityEngine;

public class NewTrainTeleport : MonoBehaviour {

    public Vector3 RespPosition;
    public Vector3 RespRotation;


    /// <summary>
    /// Needs a TrainSquad on this object. Rotation is stored as Euler angles so teleport can
    /// rebuild it.
    /// </summary>
    public void getPositionFromTrain()
    {
        var trainSquad = GetComponent<TrainSquad>();

        var pomRailInfo2 = trainSquad.GetSaveInfo();

        RespPosition = pomRailInfo2.position;
        RespRotation = pomRailInfo2.rotation.eulerAngles;






    }
    public void teleport()
    {

        RailwayLaneController.TransformInfo pomRailInfo2 = new RailwayLaneController.TransformInfo();
        pomRailInfo2.position = RespPosition;
        pomRailInfo2.rotation = Quaternion.Euler(RespRotation);


      
        var trainSquad = GetComponent<TrainSquad>();
        float simspantime = 0;
        // The returned simspantime is not used.
        trainSquad.SetSaveInfo(pomRailInfo2, out simspantime);




    }
}
