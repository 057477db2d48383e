/*
 * Ragdoll piece held on by a Joint. Awake records attachedTransform's original parent and local
 * pose, then moves it under this object. Detach puts it back under that parent with the same pose,
 * destroys the joint, launches the piece upward and plays blood.
 */
using UnityEngine;

public class RagdollSectionJoint : RagdollSection {
	public Joint attachedJoint;
	public Transform attachedTransform;
	protected Transform _attachedTransformOriginalParent;
	protected Vector3 _attachedTransformOriginalPosition;
	protected Quaternion _attachedTransformOriginalRotation;
	
	protected void Awake() {
		if (attachedTransform == null) {
			return;
		}
		_attachedTransformOriginalParent = attachedTransform.parent;
		_attachedTransformOriginalPosition = attachedTransform.localPosition;
		_attachedTransformOriginalRotation = attachedTransform.localRotation;
		//attach the transform to this object to avoid temporarily having no children
		attachedTransform.parent = transform;
	}
	
	public override void Detach() {
		// Both references are needed, and Awake stores the original pose only when
		// attachedTransform is set.
		if (attachedJoint == null || attachedTransform == null) {
			return;
		}
		attachedTransform.parent = _attachedTransformOriginalParent;
		attachedTransform.localPosition = _attachedTransformOriginalPosition;
		attachedTransform.localRotation = _attachedTransformOriginalRotation;
		
		Destroy(attachedJoint);
		//push the section upwards so people can see it go flying
		this.GetComponent<Rigidbody>().AddForce(new Vector3(0.0f, 10.0f, 0.0f), ForceMode.Impulse);
		if (bloodEffect != null) {
			bloodEffect.Play(true);
		}
	}
}
