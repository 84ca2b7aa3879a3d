using UnityEngine;

public class Projectile : MonoBehaviour {

	private bool isEnemy;
	private bool hasHit = false;

	// Use this for initialization
	void Start () {
		// A bullet that hits nothing is removed 1 s after spawning.
		Destroy(gameObject, 1f);
	}
	
	// Update is called once per frame
	void Update () {
	}

	void OnTriggerEnter2D(Collider2D collider) {
		// hasHit makes sure a bullet damages at most one target.
		if (hasHit) {
			return;
		}

		string enemyTag = "UnitsEnemy";
		if (isEnemy) {
			enemyTag = "Units";
		}

		// Trees stop bullets but take no damage.
		if (collider.gameObject.CompareTag(enemyTag) || collider.gameObject.CompareTag("Trees")) {
			hasHit = true;
			audio.Play();
			// The bullet is hidden rather than destroyed so its hit sound can keep playing.
			renderer.enabled = false;
			if (collider.gameObject.CompareTag(enemyTag)) {
				// hurt target
				collider.GetComponent<Unit>().takeDamage(5);
			}
			Destroy(gameObject, 2f);
		}
	}

	// set is enemy
	public void setEnemy(bool newStatus) {
		isEnemy = newStatus;
	}
}
