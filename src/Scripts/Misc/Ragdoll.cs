/*
 * Turns an animated character into a physics ragdoll pinned to another body, then breaks pieces
 * off as it is shaken. Activate copies the animated pose into every section and welds attachPoint
 * to the given rigidbody. Each Shake replays the particles and strengthens the screen shake. Every
 * shakesForDismemberment shakes, it detaches the next dismemberment section in order, and Drop
 * removes the weld.
 */
using UnityEngine;
using System.Collections.Generic;

public class Ragdoll : MonoBehaviour {
	public RagdollSection[] sections;
	public RagdollSection[] dismembermentSections;
	public Rigidbody attachPoint;
	public ParticleSystem shakeParticle;
	public int shakesForDismemberment;
	protected int _shakeCounter = 0;
	protected FixedJoint _attachedJoint;
	
	public void Activate(Dictionary<string,Transform> joints, Rigidbody attachment) {
		for (int i=0;i<sections.Length;i++) {
			sections[i].Activate(joints);
		}
		
		// Moving attachPoint onto the attachment first makes the joint hold it at that spot.
		attachPoint.transform.position = attachment.transform.position;
		_attachedJoint = attachPoint.gameObject.AddComponent<FixedJoint>();
		_attachedJoint.connectedBody = attachment;
		
		shakeParticle.Play();
	}
	
	public void Shake() {
		_shakeCounter++;
		shakeParticle.Stop();
		shakeParticle.Play(true);
		ScreenShake.instance.Shake(0.1f, new Vector2(_shakeCounter*0.01f, _shakeCounter*0.01f));
		
		// With shakesForDismemberment 3, shakes 3, 6 and 9 detach sections 0, 1 and 2; the value
		// must be positive, since modulo by zero throws.
		if (_shakeCounter % shakesForDismemberment != 0) {
			return;
		}
		int index = (_shakeCounter / shakesForDismemberment) - 1;
		if (index >= dismembermentSections.Length) {
			return;
		}
		dismembermentSections[index].Detach();
	}
	
	public void Drop() {
		if (_attachedJoint) {
			Destroy(_attachedJoint);
		}
	}
}
