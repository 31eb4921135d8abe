using UnityEngine;

public class DeleteParticles : MonoBehaviour {
	public float lifetime =1;

	// Use this for initialization
	void Start () {

		// lifetime is in seconds, counted from Start.
		Destroy (gameObject, lifetime);
	}
	

}
