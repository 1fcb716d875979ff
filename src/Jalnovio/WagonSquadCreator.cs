/*
 * Declares a Singleton-based component holding one private TrainSquad reference and an empty
 * Start.
 */
using UnityEngine;


namespace Jalnovio {
    public class WagonSquadCreator : Singleton<WagonSquadCreator> {
        TrainSquad squad;
        private void Start() {
        }
    }
}
