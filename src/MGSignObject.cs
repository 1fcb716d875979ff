/*
 * An empty component with no fields, usable only as a marker.
 */
using UnityEngine;

public class MGSignObject : MonoBehaviour
{
}
