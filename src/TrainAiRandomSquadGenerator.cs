/*
 * Keeps pools of AI locomotives and cars and builds AI trains from them, then takes trains apart
 * again so their vehicles can be reused. Awake loads the loco and car prefabs from Resources,
 * instantiates them, and parents them under the folder transforms. getNextAiTrain creates a train
 * from the prefab, and assemblyTrain moves one random loco and several random cars out of the
 * pools into its squad. disassemblyTrain returns the squad's vehicles to the pools and destroys
 * the train, so the pools shrink while trains are running.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TrainAiRandomSquadGenerator : MonoBehaviour
{

    /// <summary>
    /// Set in Awake, or found in the scene on first access if Awake has not run yet.
    /// </summary>
    private static TrainAiRandomSquadGenerator _instance;

    [Header("trains")]
    public TrainEngineAI trainPrefab;
    [Header("locos")]
    public Transform locosFolder;
    public List<RailVehicle> locos;
    [Header("waggons")]
    public Transform waggonssFolder;
    public List<RailVehicle> waggons;

    public static TrainAiRandomSquadGenerator Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<TrainAiRandomSquadGenerator>();
            }
            return _instance;
        }
    }

    private void Awake()
    {
        _instance = this;
        locos = new List<RailVehicle>(Resources.LoadAll<RailVehicle>("Prefabs/Trains/LocosAi"));
        waggons = new List<RailVehicle>(Resources.LoadAll<RailVehicle>("Prefabs/Trains/CarsAi"));
        for (int i = 0; i < locos.Count; i++)
        {
            // The prefab is replaced by its scene instance, so the list holds reusable objects
            // rather than assets.
            locos[i] = Instantiate(locos[i]);
            locos[i].transform.SetParent(locosFolder);
        }
        for (int i = 0; i < waggons.Count; i++)
        {
            waggons[i] = Instantiate(waggons[i]);
            waggons[i].transform.SetParent(waggonssFolder);
        }
        List<RailVehicle> addwaggons = new List<RailVehicle>();
        for (int i = 0; i < waggons.Count; i++)
        {
            // Each car instance is cloned ten more times; for example, 4 car prefabs give 4 + 40 =
            // 44 pooled waggons.
            for (int j = 0; j < 10; j++)
            {
                RailVehicle newItem = Instantiate(waggons[i]);
                addwaggons.Add(newItem);
                newItem.transform.SetParent(waggonssFolder);
            }
        }
        // The copies are added only after the loop, so the loop's waggons.Count still counts just
        // the first instances.
        waggons.AddRange(addwaggons);
    }

    public void disassemblyTrain(TrainEngineAI train)
    {
        // Index 0 goes back to the loco pool and every later index to the waggon pool.
        train.getSquad.vechicles[0].transform.SetParent(locosFolder);
        locos.Add(train.getSquad.vechicles[0]);

        for (int i = 1; i < train.getSquad.vechicles.Count; i++)
        {
            train.getSquad.vechicles[i].transform.SetParent(waggonssFolder);
            waggons.Add(train.getSquad.vechicles[i]);
        }

        // The vehicles were moved to the folders first, so destroying the train does not destroy
        // them along with it.
        train.gameObject.SetActive(false);
        train.getSquad.ClearAllLists();
        Destroy(train.gameObject);
    }

    public void assemblyTrain(TrainEngineAI train,RailwayLaneController.TransformInfo sourceInfo)
    {
        RailVehicle[] locosAdd = new RailVehicle[1];

        for (int i = 0; i < locosAdd.Length; i++)
        {
            int randomLocoId = Random.Range(0, locos.Count);

            RailVehicle newLoco = locos[randomLocoId];
            // Removing the vehicle from the pool keeps it from being given to two trains at once.
            locos.RemoveAt(randomLocoId);
            newLoco.transform.SetParent(train.transform);
            locosAdd[i] = newLoco;
        }
        train.getSquad.vechicles.AddRange(locosAdd);

        // The integer overload excludes the upper bound, so a train gets 3 to 9 cars.
        RailVehicle[] waggonsAdd = new RailVehicle[ Random.Range(3, 10)];

        for (int i = 0; i < waggonsAdd.Length; i++)
        {
            int randomWaggonId = Random.Range(0, waggons.Count);

            RailVehicle newWaggon = waggons[randomWaggonId];
            waggons.RemoveAt(randomWaggonId);
            newWaggon.transform.SetParent(train.transform);
            waggonsAdd[i] = newWaggon;
        }
        train.getSquad.vechicles.AddRange(waggonsAdd);

        MovableObjects.AttachTransform(train.transform);
        train.getSquad.SetState(TrainSquad.SquadState.AI);
        train.getSquad.transformInfo.CopySettings(sourceInfo);
        train.gameObject.SetActive(true);
        // The wagon list is refreshed last, after all vehicles are added and the train is active.
        train.getSquad.RefreshWagonsList();
    }

    public TrainEngineAI getNextAiTrain(RailwayLaneController.TransformInfo sourceInfo)
    {
        TrainEngineAI output = Instantiate(trainPrefab);
        assemblyTrain(output, sourceInfo);
        return output;
    }
}
