/*
 * Ragdoll piece that rides its parent as a kinematic body until Detach unparents it, turns physics
 * on, kicks it upward and plays blood.
 */
using UnityEngine;

public class RagdollSectionParented : RagdollSection {
	public Rigidbody attachedRigidbody;
	
	protected void Awake() {
		attachedRigidbody.isKinematic = true;
	}
	
	public override void Detach() {
		transform.parent = null;
		attachedRigidbody.isKinematic = false;
		attachedRigidbody.AddForce(new Vector3(0.0f, 10.0f, 0.0f), ForceMode.Impulse);
		if (bloodEffect != null) {
			bloodEffect.Play(true);
		}
	}
}
