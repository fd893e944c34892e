using UnityEngine;

namespace GameClient {

/// <summary>
/// Tilts the transform away from a hit direction and back again, blending a new kick with what
/// remains of earlier kicks.
/// </summary>
public class HeadShotAnimation : MonoBehaviour {
	//Public fields
	public float angle = 30.0f;
	public float speed = 5.0f;

	//Private fields
	private Quaternion prevRotations = Quaternion.identity;
	private float prevWeight = 0.0f;

	private Quaternion rotation = Quaternion.identity;
	private float weight = 0.0f;
	private float progress = 2.0f;


	/// <summary>
	/// Folds any running kick into the previous-kick pair, weighted by current weights, before
	/// restarting at progress 0.
	/// </summary>
	public void Shot(Vector3 direction) {
		if (weight > 0.0f) {
			float q = weight / (weight + prevWeight);
			prevRotations = Quaternion.Lerp(prevRotations, rotation, q);
			prevWeight += weight;
			weight = 0.0f;
		}
		progress = 0.0f;

		//Compute the rotation axis (vector product of the world up vector by the direction).
		Vector3 axis = Vector3.Cross(Vector3.up, direction).normalized;
		//Compute the final rotation.
		rotation = Quaternion.AngleAxis(angle, axis);
	}

	/// <summary>
	/// Runs after animation so the kick is layered on top of the pose set this frame.
	/// </summary>
	private void LateUpdate() {
		//Update the progress.
		float dt = speed * Time.deltaTime;

		// Previous kicks decay linearly at speed per second and never go below zero.
		prevWeight -= Mathf.Min(prevWeight, dt);

		progress += dt;
		if (progress > 2.0f) {
			progress = 2.0f;
		}
		// Weight ramps 0 to 1 to 0 as progress goes 0 to 2; with speed 5 a kick lasts 0.4 seconds.
		weight = (progress > 1.0f) ? (2.0f - progress) : (progress);
		//Update the rotation.
		Quaternion newRotation = transform.rotation;
		Quaternion right = newRotation;
		newRotation = Quaternion.Lerp(newRotation, prevRotations * right, prevWeight);
		newRotation = Quaternion.Lerp(newRotation, rotation * right, weight);
		transform.rotation = newRotation;
	}
}
}
