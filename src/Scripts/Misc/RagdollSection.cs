/*
 * Base for a ragdoll piece. Activate snaps each of its joints to the animated transform with the
 * same name and skips names missing from the dictionary. Subclasses define how Detach frees the
 * piece.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class RagdollSection : MonoBehaviour {
	public Transform[] joints;
	public ParticleSystem bloodEffect;
	
	public abstract void Detach();
	public void Activate(Dictionary<string,Transform> animatedJoints) {
		for (int i=0;i<joints.Length;i++) {
			if (!animatedJoints.ContainsKey(joints[i].name)) {
				continue;
			}
			Transform animatedJoint = animatedJoints[joints[i].name];
			joints[i].position = animatedJoint.position;
			joints[i].rotation = animatedJoint.rotation;
		}
	}
}
