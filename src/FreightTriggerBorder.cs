/*
 * Lays out a trigger border along an alignment transform, whose local Z scale gives the border
 * length. It places and sizes the start, end, middle and icon parts, sets the given material on
 * every child renderer, and reparents the border. Each object it changes is passed to
 * UndoRecorder.Record before the changes and to DirtMe after them. It can also hide the new
 * parent's own renderer.
 */
using UnityEngine;

public class FreightTriggerBorder : MonoBehaviour
{
	public void AlignTo(Transform _alignment, Transform _parent, Material _material, bool disableParentRenderer = true)
	{
		UndoRecorder.Record(base.gameObject);
		UndoRecorder.Record(this.start.gameObject);
		UndoRecorder.Record(this.end.gameObject);
		UndoRecorder.Record(this.mid.gameObject);
		UndoRecorder.Record(this.icon.gameObject);
		this.alignment = _alignment;
		Renderer[] renderers = base.GetComponentsInChildren<Renderer>();
		for (int i = 0; i < renderers.Length; i++)
		{
			renderers[i].material = _material;
		}
		// Unparenting first lets the world position and rotation below be set directly; the later
		// SetParent keeps that world pose.
		base.transform.SetParent(null);
		base.transform.position = this.alignment.position;
		// The extra 90 degrees about Y lines the border's local X axis up with the alignment's Z
		// axis, which is the length axis used below.
		base.transform.rotation = this.alignment.rotation * Quaternion.Euler(new Vector3(0f, 90f, 0f));
		float z = this.alignment.localScale.z;
		this.start.localRotation = Quaternion.Euler(new Vector3(0f, 180f, 0f));
		// The ends sit half the length either side of the centre: for z = 10, start is at +5 and
		// end at -5 on local X, and start is turned 180 degrees to face the other way.
		this.start.localPosition = Vector3.right * z / 2f;
		this.start.localScale = Vector3.one;
		this.end.localRotation = Quaternion.identity;
		this.end.localPosition = Vector3.left * z / 2f;
		this.end.localScale = Vector3.one;
		this.mid.localRotation = Quaternion.identity;
		this.mid.localPosition = Vector3.zero;
		// The middle widens only past length 14, where its X scale is still 1: for z = 20 it is
		// 1 + (2.0 - 1.4) = 1.6.
		this.mid.localScale = ((z > 14f) ? (Vector3.one + Vector3.right * (0.1f * z - 1.4f)) : Vector3.one);
		this.icon.localRotation = Quaternion.identity;
		this.icon.localPosition = Vector3.zero;
		this.icon.localScale = Vector3.one;
		base.transform.SetParent(_parent);
		UndoRecorder.DirtMe(base.gameObject);
		UndoRecorder.DirtMe(this.start.gameObject);
		UndoRecorder.DirtMe(this.end.gameObject);
		UndoRecorder.DirtMe(this.mid.gameObject);
		UndoRecorder.DirtMe(this.icon.gameObject);
		if (disableParentRenderer)
		{
			UndoRecorder.Record(_parent.gameObject);
			Renderer parentRenderer = _parent.GetComponent<Renderer>();
			if (parentRenderer != null)
			{
				parentRenderer.enabled = false;
			}
			UndoRecorder.DirtMe(_parent.gameObject);
		}
	}

	public Transform start;

	public Transform mid;

	public Transform icon;

	public Transform end;

	public Transform alignment;
}
