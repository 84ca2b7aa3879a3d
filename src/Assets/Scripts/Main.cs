using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Unit.Start looks this up with Camera.main.GetComponent&lt;Main&gt;(), so this component must sit
/// on the main camera.
/// </summary>
public class Main : MonoBehaviour {

	public Unit prefabUnit, prefabUnitEnemy;
	public Transform prefabBlood;
	public AudioClip soundBlip, soundDeath;

	public GUISkin theSkin;

	// movement target
	public Transform moveTarget;

	public Transform prefabSceneryTree;
	
	private Vector3 unitStartPos = new Vector3(-7.5f, 0, 0);
	private Vector3 unitEnemyStartPos = new Vector3(9.5f, 0, 0);

	private Vector2 sceneBoundTop = new Vector2(-7, 4);
	private Vector2 sceneBoundBottom = new Vector2(7, -4);

	/// <summary>
	/// Number of enemies spawned back to back, one per frame, before each spawn waits
	/// spawnInterval. After 30 s it becomes round(t/30); for example, at 90 s it is 3.
	/// </summary>
	private int spawnCount = 3;
	private int spawnCountMax = 10;
	private float spawnInterval = 15f; // it takes an enemy this many seconds to spawn, by max counts

	private int sceneTreeCount = 6;

	public List<Unit> units, unitsEnemy;
	public List<Trench> trenches;

	private int score = 0;
	private int unitsKilled = 0;

	private Vector3 lastClick = Vector3.zero;

	// Use this for initialization
	void Start () {
		units = new List<Unit>();
		unitsEnemy = new List<Unit>();
		trenches = new List<Trench>();
		
		// All five player units start stacked on the same position.
		for (int i = 0; i < 5; i++) {
			Unit thisUnit = Instantiate(prefabUnit, unitStartPos, Quaternion.identity) as Unit;
			units.Add(thisUnit);
		}

		// for each trench, add to an array for possible movement, make trees spawn over time
		setupTrenches();
		// setupTrenches must run first. Scenery placement checks distances to trenches, and
		// enemyPathing picks random entries from the trenches list.
		StartCoroutine("setupScenery");

		// spawn the enemies
		StartCoroutine(enemySpawning());

		// check if an enemy should move
		StartCoroutine("enemyPathing");

		// check the winning statuses
		StartCoroutine("winCheck");

		// The marker starts at the units' spawn point rather than gliding there from wherever it
		// was placed.
		lastClick = unitStartPos;

		playBlip();
		// player stats
		SendProgress("plat-" + WWW.EscapeURL(SystemInfo.operatingSystem), "1", "count");
	}
	
	// Update is called once per frame
	void Update () {
		

		processClick();

		// click target
		moveTarget.Rotate(Vector3.forward * 60.0f * Time.deltaTime);
		if (moveTarget.position != lastClick) {
			// The marker glides to the last click at 25 units per second instead of jumping.
			moveTarget.position = Vector3.MoveTowards(moveTarget.position, lastClick, 25.0f * Time.deltaTime);
		}
	}


	void OnGUI() {
		GUI.skin = theSkin;
		GUIStyle baseStyle = GUI.skin.label;
		int fontSize = 12;
		GUI.skin.button.fontSize = fontSize;
		GUI.skin.box.fontSize = fontSize;
		baseStyle.fontSize = fontSize;

		// GUI standard stuff
		GUI.Box(new Rect(10, 10, 120, 100), "Trench War!\nby\n BrivoLin");
		if (GUI.Button(new Rect(20, 80, 100, 24), "Restart")) {
			Debug.LogWarning("Restart");
			Application.LoadLevel("Title");
		}

		GUI.Box(new Rect(Screen.width - 140, 10, 120, 40), "Score: " + score + "");
	}

	// call to kill and leave a streak mark, later other effects can be attached to this
	public void createBloodAt(Vector3 inPos) {
		// The fixed z of 0.5 puts every blood mark at the same depth, whatever the unit's z was.
		inPos.z = 0.5f;
		Instantiate(prefabBlood, inPos, Quaternion.identity);
	}

	// spawn enemy units
	private IEnumerator enemySpawning() {
		while (true) {
			// Destroyed units compare equal to null under Unity's ==, so killed enemies drop out
			// of the count here.
			unitsEnemy.RemoveAll(delegate(Unit item) { return item == null; }); // the dead don't count
			Debug.Log("enemySpawning init. Current count: " + unitsEnemy.Count);
			// spawn while less than desired count
			while (unitsEnemy.Count < spawnCountMax) {
				// boost spawns over 30 seconds, needs a shorter delay between spawns
				if (Time.timeSinceLevelLoad > 30) {
					// The value is recomputed on every pass, so bursts grow over time: 60 s gives
					// 2, and 120 s gives 4.
					spawnCount = (int) Mathf.Round(Time.timeSinceLevelLoad / 30.0f);
					Debug.Log("enemySpawning spawnCount set: " + spawnCount);
				}

				// remove dead placeholders
				unitsEnemy.RemoveAll(delegate(Unit item) {
					return item == null;
				});

				// try to spawn the needed unit
				spawnEnemyUnit();

				// wait for teh needed time to spawn another unit
				if (unitsEnemy.Count < spawnCount) {
					// While fewer than spawnCount enemies are alive, the next one spawns on the
					// next frame.
					yield return null;
				} else {
					yield return new WaitForSeconds(spawnInterval);
				}
			}

			// Once spawnCountMax (10) enemies are alive, the list is rechecked every second.
			yield return new WaitForSeconds(1f);
		}
	}

	// attempt to spawn an enemy
	public void spawnEnemyUnit() {
		Debug.Log("* Spawning enemy #" + unitsEnemy.Count);
		Unit thisUnit = Instantiate(prefabUnitEnemy, unitEnemyStartPos, Quaternion.identity) as Unit;
		unitsEnemy.Add(thisUnit);
	}

	// check each unit to see if they need to move towards another point
	private IEnumerator enemyPathing() {
		while (true) {
			yield return new WaitForSeconds(5f);

			// This walks backwards because enemySpawning can shrink the list during each 0.2 s
			// wait. For example, with i = 6 and the list dropping to 5, the next i is 4.
			int i = unitsEnemy.Count-1;
			while (i >= 0) {
				int r = Random.Range(0, trenches.Count);
				Vector3 targetLoc = trenches[r].transform.position;

				unitsEnemy[i].moveTo(targetLoc);
				yield return new WaitForSeconds(0.2f);
				i = Mathf.Min(i, unitsEnemy.Count) - 1; // the dead may have been dropped meanwhile
			}
		}
	}

	// go to the closest trench
	private Vector3 findClosestTrench(Unit thisUnit) {
		Vector3 targetLoc = Vector3.zero;
		float closestDist = 100000f;

		// for each trench...
		foreach (Trench thisTrench in trenches) {
			// sanity
			if (thisUnit == null) {
				continue;
			}

			// see if this is closer than the last
			float thisDist = Vector3.Distance(thisTrench.transform.position, thisUnit.transform.position);
			if (thisDist > 2f && thisDist < closestDist) {
				closestDist = thisDist;
				targetLoc = thisTrench.transform.position;
			}
		}

		return targetLoc;
	}

	// checks if someone has won, if so, load win page
	private IEnumerator winCheck() {
		// Checked every 2 s. Only the player losing every unit ends the loop and the scene.
		while(true) {
			yield return new WaitForSeconds(2f);

			// Enemy win status
			int enemyAlive = 0;
			foreach (Unit thisUnit in unitsEnemy) {
				if (thisUnit.health > 0) {
					enemyAlive++;
				}
			}

			// my win status
			int unitAlive = 0;
			// Player units are never removed from this list. Killed ones keep health 0 because
			// takeDamage clamps at 0, so counting health > 0 gives the survivors.
			foreach (Unit thisUnit in units) {
				if (thisUnit.health > 0) {
					unitAlive++;
				}
			}

			if (unitAlive == 0) {
				// load your lose state!
				saveStats(enemyAlive, unitAlive);
				SendProgress("score", score.ToString(), "value");
				SendProgress("lived", Mathf.Round(Time.timeSinceLevelLoad).ToString(), "value");
				yield return new WaitForSeconds(3f);
				playBlip();
				Application.LoadLevel("Outro");
				break;
			}
		}
	}

	// save stats before loading outro
	private void saveStats(int enemyAlive, int unitAlive) {
		PlayerPrefs.SetInt("enemyAlive", enemyAlive);
		PlayerPrefs.SetInt("unitAlive", unitAlive);
		PlayerPrefs.SetInt("lastScore", score);
		PlayerPrefs.SetInt("lastUnitsKilled", unitsKilled);
		// Stored in seconds. Win shows it rounded to minutes.
		PlayerPrefs.SetFloat("lastTimeLived", Time.timeSinceLevelLoad);
		// NOW SAVE!
		PlayerPrefs.Save();
	}

	public void scoreIncr(int inAmt) {
		score += inAmt;
	}

	public void unitKillIncr() {
		unitsKilled += 1;
	}

	// setups scenery around the trenches
	private IEnumerator setupScenery() {

		// loop by tree count
		for (int i = 0; i < sceneTreeCount; i++) {
			Transform thisTree = (Instantiate(prefabSceneryTree) as Transform);
			// The tree is parked at (14, -8), outside the scene bounds, until a free spot is
			// found.
			thisTree.position = new Vector3(sceneBoundBottom.x*2f, sceneBoundBottom.y*2f, 0);

			// attempt a spawn
			Vector3 checkedLoc = Vector3.zero;
			while (true) {
				// Picks a random point inside the box spanned by sceneBoundTop and
				// sceneBoundBottom.
				checkedLoc = new Vector3(Random.Range(sceneBoundTop.x, sceneBoundBottom.x), Random.Range(sceneBoundTop.y, sceneBoundBottom.y), 0);

				// check against each trench
				bool safeLoc = true;
				foreach (Trench thisTrench in trenches) {
					// A tree must be at least 3 units from every trench. Each rejected try yields
					// a frame, so the search spreads over frames.
					if (Vector3.Distance(thisTrench.transform.position, checkedLoc) < 3f) {
						safeLoc = false;
						break;
					}
				}

				// is this location free?
				if (safeLoc) {
					thisTree.position = checkedLoc;
					break;
				}

				yield return null;
			}
			yield return null;
		}

		Debug.Log("* Scenery setup complete");
	}

	private void setupTrenches() {
		// find all game objects tagged trench
		GameObject[] trenchObjs = GameObject.FindGameObjectsWithTag("Trenches");
		foreach (GameObject thisTrench in trenchObjs ) {
			trenches.Add(thisTrench.GetComponent<Trench>());
		}

		Debug.Log("* Added " + trenches.Count + " Trenches");
	}

	// process click movement
	private void processClick() {
		// Acts only on release of the left button, not while it is held.
		if (!Input.GetMouseButtonUp(0)) {
			return;
		}
		Ray theScreenRay = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit theHit = new RaycastHit();

		// Only clicks that hit a 3D collider within 100 units issue a move order.
		if (Physics.Raycast(theScreenRay, out theHit, 100.0f)) {
			Vector3 hitPos = theHit.point;

			// process move for units
			foreach (Unit thisUnit in units) {
				thisUnit.moveTo(hitPos);
				lastClick = hitPos;
				// The marker is kept at z = 0.6. Units themselves flatten targets to z = 0 in
				// moveTo.
				lastClick.z = 0.6f;
			}
		}
	}

	public void playBlip() {
		audio.PlayOneShot(soundBlip);
	}

	public void playDeath() {
		audio.PlayOneShot(soundDeath, 0.2f);
	}



	// Send ^ playerprogress to server
	public void SendProgress(string mkey, string mval, string mvalType) {
		StartCoroutine(SendProgressReq(mkey, mval, mvalType));
	}
	/// <summary>
	/// The key and value are put into the query unescaped, so callers must escape them, as Start
	/// does with EscapeURL.
	/// </summary>
	private IEnumerator SendProgressReq(string mkey, string mval, string mvalType) {
		// build off user url
		string outUrl = "http://metrics.example/api?u=stats@studio.example&stat=ludum-29-"+mkey+"&" + mvalType + "=" + mval;

		// get this new url
		WWW req = new WWW(outUrl);

		// wait for url
		float elapsedTime = 0.0f;

		while (!req.isDone) {
			// while it's not finished, keep checking it for completion
			elapsedTime += Time.deltaTime;
			// The timeout adds up frame deltaTime. After 10 s the request is abandoned, and since
			// isDone is still false it is logged as a failure.
			if (elapsedTime > 10.0) {
				Debug.Log("playerData break-ing on elapsedtime > 10");
				break;
			}
			yield return null;
		}

		// check for errors
		if (req.isDone == false || string.IsNullOrEmpty(req.error) == false) {
			Debug.Log(string.Format("Fail on req\n{0}", req.error));
			yield break;
		}
		string resp = req.text;
		Debug.Log("* SendProgress " + mkey + " " + mvalType + "=" + mval + ": " + resp);
		yield return null;
	}
}
