// Stand-in for Unity Standard Assets' ThirdPersonCharacter: moves and turns its transform directly, no animator or physics.
using UnityEngine;

namespace UnityStandardAssets.Characters.ThirdPerson
{
    public class ThirdPersonCharacter : MonoBehaviour
    {
        /// <summary>
        /// Moves the transform by move (world units per second) over this frame's Time.deltaTime and
        /// turns it to face the horizontal part of move. Crouch and jump are ignored.
        /// </summary>
        public void Move(Vector3 move, bool crouch, bool jump)
        {
            transform.position = transform.position + move * Time.deltaTime;
            Vector3 flat = new Vector3(move.x, 0f, move.z);
            if (flat.sqrMagnitude > 1e-6f)
            {
                transform.rotation = Quaternion.LookRotation(flat.normalized, Vector3.up);
            }
        }
    }
}
