using UnityEngine;

public class deadCollider : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	/// <summary>
	/// Destroys whatever enters this trigger, whatever its tag.
	/// </summary>
	void OnTriggerEnter(Collider other){

        Destroy(other.gameObject);

	}
}
