using UnityEngine;

public class TrainJoint : MonoBehaviour {
    /// <summary>
    /// Coupling needs two different squads, with this joint's squad Controlled and the other Free
    /// (a detached or left player squad: the merge reads its profile entry and mission slots, which
    /// AI squads lack). The order matters, so only the controlled side acts.
    /// </summary>
    private static bool MatchEachOther(TrainJoint primaryJoint, TrainJoint secondJoint, out TrainSquad primarySquad, out TrainSquad secondSquad) {
        primarySquad = null;
        secondSquad = null;
        if (primaryJoint == null || secondJoint == null) {
            return false;
        }

        primarySquad = primaryJoint.GetComponentInParent<TrainSquad>();
        secondSquad = secondJoint.GetComponentInParent<TrainSquad>();
        if (primarySquad == null || secondSquad == null) {
            return false;
        }

        if (primarySquad == secondSquad) {
            return false;
        }

        if (primarySquad.state != TrainSquad.SquadState.Controlled ||
            secondSquad.state != TrainSquad.SquadState.Free) {
            return false;
        }

        return true;
    }

    private void OnTriggerEnter(Collider other) {
        var primaryJoint = this;
        var secondJoint = other.GetComponent<TrainJoint>();
        TrainSquad primarySquad, secondSquad;
        if (!MatchEachOther(primaryJoint, secondJoint, out primarySquad, out secondSquad))
            return;
        primarySquad.AddSecondSquad(secondSquad, primaryJoint, secondJoint);
    }

    private void OnTriggerExit(Collider other) {
        var primaryJoint = this;
        var secondJoint = other.GetComponent<TrainJoint>();
        TrainSquad primarySquad, secondSquad;
        if (!MatchEachOther(primaryJoint, secondJoint, out primarySquad, out secondSquad))
            return;
        // On exit, it couples only when the other joint is at least as close to this vehicle's
        // body as this joint, meaning the joints passed each other.
        var primaryJointVehicle = primaryJoint.GetComponentInParent<RailVehicle>();
        if (Vector3.Distance(primaryJointVehicle.Body.transform.position, primaryJoint.transform.position) <
            Vector3.Distance(primaryJointVehicle.Body.transform.position, secondJoint.transform.position)) {
            return;
        }

        primarySquad.AddSecondSquad(secondSquad, primaryJoint, secondJoint);
    }
}
