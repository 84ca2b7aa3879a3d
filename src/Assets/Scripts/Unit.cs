using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Whether a unit is player or enemy is decided only by its "UnitsEnemy" tag, read in Start.
/// </summary>
public class Unit : MonoBehaviour {

	private float speed = 1.1f;

	private Vector3 lastTarget = Vector3.zero;

	// units can fire bullets!
	public Transform prefabBullet;
	public Transform prefabHitbar;

	private Transform hitBar;

	// unit health
	private float maxHealth = 30f;
	/// <summary>
	/// Public because Main.winCheck reads it to count survivors.
	/// </summary>
	public float health = 30;
	private bool firing = false;
	private bool inTrench = false;
	private bool isEnemy = false;
	
	// main script
	private Main main;

	private SpriteRenderer sprRenderer;

	// Use this for initialization
	void Start () {
		main = Camera.main.GetComponent<Main>();
		// The unit holds its spawn position until moveTo gives a new target.
		lastTarget = transform.position;

		// attack based on timings
		StartCoroutine("attackLoop");

		if (gameObject.CompareTag("UnitsEnemy")) {
			isEnemy = true;
		}
		hitBar = Instantiate(prefabHitbar) as Transform;

		sprRenderer = GetComponent<SpriteRenderer>();
	}
	
	// Update is called once per frame
	void Update () {
		updateHealth();
	}

	void FixedUpdate() {
		// just move to a tap if not close enough
		if (!firing && Vector3.Distance(lastTarget, transform.position) > 0.5f) {
			turnToFace(lastTarget);

			float useSpeed = speed;
			if (!inTrench) {
				// fighting in the open is no fun
				useSpeed = speed*0.4f;
			}

			// new move logic
			transform.position = Vector3.MoveTowards(transform.position, lastTarget, Time.deltaTime * useSpeed);
		}
	}

	// called publicly by attackers
	public void takeDamage(float inDamage) {
		if (inTrench) {
			// A unit in a trench takes 60% damage, so a 5-point bullet does 3.
			inDamage *= 0.6f;
		}
		health -= inDamage;
		StartCoroutine("doDamageEffect");

		// Health is only clamped here. The death itself happens on the next Update, through
		// updateHealth.
		if (health < 0) {
			health = 0;
		}
	}

	void updateHealth() {
		// visual hitbar
		hitBar.transform.position = transform.position + new Vector3(0, 0.22f, 0);

		// kill off really healthy and dead status
		if (health >= maxHealth) {
			health = maxHealth;
			hitBar.renderer.enabled = false;
			return;
		}
		
		// die if needed
		if (health <= 0) {
			killSelf();
			return;
		}

		// show hitbar
		hitBar.renderer.enabled = true;

		// update allowed width
		Vector3 scaleV = Vector3.one;
		// The bar width is the health fraction; for example, 15/30 gives an x scale of 0.5.
		scaleV.x = health/maxHealth;
		hitBar.localScale = scaleV;
	}

	// process moving as needed
	public void moveTo(Vector3 targetPos) {
		// z is flattened to 0 so the distance checks in FixedUpdate work in the 2D plane.
		targetPos.z = 0;
		lastTarget = targetPos;
	}
	
	// turn unit to face a target
	void turnToFace(Vector3 theTarget) {
		Vector3 dir = theTarget - this.transform.position;
		float angle = Mathf.Atan2(dir.y, dir.x)*Mathf.Rad2Deg;
		this.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
	}

	void OnTriggerEnter2D(Collider2D collider) {
		if (collider.gameObject.CompareTag("Trenches")) {
			inTrench = true;
		}
	}

	void OnTriggerExit2D(Collider2D collider) {
		if (collider.gameObject.CompareTag("Trenches")) {
			inTrench = false;
		}
	}

	// loops continuously to attack the closest unit
	private IEnumerator attackLoop() {
		while(true) {
			// choose a countdown time to run again
			yield return new WaitForSeconds(Random.Range(1.6f, 2.2f));

			Unit targetUnit = null;
			// acquire target
			while (true) {
				// The range is 3, or 5 from inside a trench. The search repeats every 0.5 s until
				// a target is in range.
				float attackRange = 3f;
				if (inTrench) {
					attackRange = 5;
				}

				// look for target
				targetUnit = getClosestTarget(this.transform.position, attackRange);
				if (targetUnit != null) {
					break;
				}

				yield return new WaitForSeconds(0.5f);
			}

			// wind up fire
			firing = true;
			yield return new WaitForSeconds(0.4f);

			// fire bullet
			Transform thisBullet = Instantiate(prefabBullet, transform.position + (transform.right * 0.2f), Quaternion.identity) as Transform;
			thisBullet.GetComponent<Projectile>().setEnemy(isEnemy);

			// face target
			if (targetUnit == null) {
				// missed chance
				firing = false;
				continue;
			}
			// The bullet copies the unit's new facing and is pushed along transform.right.
			turnToFace(targetUnit.transform.position);
			
			thisBullet.rotation = this.transform.rotation;
			// add some force to it tho
			thisBullet.rigidbody2D.AddForce(transform.right*100.0f);
			audio.Play();

			// wait a bit
			yield return new WaitForSeconds(0.2f);
			firing = false;
		}
	}

	public Unit getClosestTarget(Vector3 fromLoc, float attackRange) {
		Unit targetUnit = null;
		float closestDist = 100000;

		// which units to target
		List<Unit> targetsToCheck = new List<Unit>();
		if (isEnemy) {
			// This uses Main's lists directly, not copies, so newly spawned units are seen at
			// once.
			targetsToCheck = main.units;
		} else {
			targetsToCheck = main.unitsEnemy;
		}

		// loop through targets and see if any within attack range are closer than the last
		foreach (Unit thisUnit in targetsToCheck) {
			// Destroyed units still in the list compare equal to null and are skipped.
			if (thisUnit == null) {
				continue;
			}

			// get distance to unit
			float thisDist = Vector3.Distance(fromLoc, thisUnit.transform.position);
			// The range check is inclusive: a target exactly at attackRange counts.
			if (thisDist < closestDist && thisDist <= attackRange) {
				// set new target!
				closestDist = thisDist;
				targetUnit = thisUnit;
			}
		}
		return targetUnit;
	}

	/// <summary>
	/// Each hit starts its own flash. Overlapping hits end white once the last 0.3 s wait is over.
	/// </summary>
	private IEnumerator doDamageEffect() {
		// show damage!
		sprRenderer.color = Color.yellow;
		yield return new WaitForSeconds(0.3f);
		sprRenderer.color = Color.white;
	}

	// kill unit
	public void killSelf() {
		// Only enemy deaths add 10 to the score and count as kills.
		if (isEnemy) {
			main.scoreIncr(10);
			main.unitKillIncr();
		}

		// The hit bar is a separate, unparented object, so it has to be destroyed explicitly.
		Destroy(hitBar.gameObject);
		main.playDeath();
		
		// kill!
		main.createBloodAt(transform.position);
		Destroy(this.gameObject);
	}
}
