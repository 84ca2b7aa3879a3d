using UnityEngine;

public class Title : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		// Any left click on the title screen starts the "Main" scene.
		if (Input.GetMouseButtonDown(0)) {
			Application.LoadLevel("Main");
		}
	}
}
