/*
 * A railway-placed object that adds only the playerTrain flag to ObjectOnRailway.
 */
using UnityEngine;

using Jalnovio;

public class TrainSpawnPoint : ObjectOnRailway
{
    public bool playerTrain = false;
}
