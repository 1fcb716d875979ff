/*
 * Subclass of MGAiLane that adds no members of its own.
 */
using UnityEngine;

public class MGAiCrossingLane : MGAiLane {
}
