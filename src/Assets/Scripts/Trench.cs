/*
 * Counts objects tagged Units inside this trench's trigger and tints the sprite light green while
 * that count is above zero, white otherwise.
 */
using UnityEngine;

public class Trench : MonoBehaviour {

	private int inTrench = 0;

	private SpriteRenderer sprRenderer;

	// Use this for initialization
	void Start () {
		sprRenderer = GetComponent<SpriteRenderer>();
	}
	
	// Update is called once per frame
	void Update () {
		if (inTrench > 0) {
			sprRenderer.color = new Color(0.79f, 0.98f, 0.69f, 1f);
		} else {
			sprRenderer.color = Color.white;
		}
	}

	void OnTriggerEnter2D(Collider2D collider) {
		if (collider.gameObject.CompareTag("Units")) {
			inTrench += 1;
		}
	}

	void OnTriggerExit2D(Collider2D collider) {
		// The zero check keeps the count from going negative on an unmatched exit.
		if (collider.gameObject.CompareTag("Units") && inTrench > 0) {
			inTrench -= 1;
		}
	}
}
