/*
 * Captures a train's pose into two editable fields and can put the train back there.
 * getPositionFromTrain copies the sibling TrainSquad's save info into RespPosition and
 * RespRotation, and teleport rebuilds a TransformInfo from those fields and hands it to
 * SetSaveInfo.
 */
using UnityEngine;

public class NewTrainTeleport : MonoBehaviour {

    public Vector3 RespPosition;
    public Vector3 RespRotation;


    public void getPositionFromTrain()
    {
        var trainSquad = GetComponent<TrainSquad>();

        var saveInfo = trainSquad.GetSaveInfo();

        RespPosition = saveInfo.position;
        // Kept as Euler angles in degrees; teleport turns them back into a rotation with
        // Quaternion.Euler.
        RespRotation = saveInfo.rotation.eulerAngles;






    }
    public void teleport()
    {

        RailwayLaneController.TransformInfo saveInfo = new RailwayLaneController.TransformInfo();
        saveInfo.position = RespPosition;
        saveInfo.rotation = Quaternion.Euler(RespRotation);


      
        var trainSquad = GetComponent<TrainSquad>();
        float distanceFromSource = 0;
        // The returned distanceFromSource is not used.
        trainSquad.SetSaveInfo(saveInfo, out distanceFromSource);




    }
}
