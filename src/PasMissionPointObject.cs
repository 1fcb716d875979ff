/*
 * Passenger station asset holding a name and its neighbouring stations.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Passenger Mission Point")]
public class PasMissionPointObject : ScriptableObject, IMissionPointObject {
    public string stationName;

    public List<PasMissionPointObject> neighbours;
}
