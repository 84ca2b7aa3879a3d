/*
 * Shows the end screen: it reads the match stats saved to PlayerPrefs, plays the win sound once,
 * and draws the score over a two-column stat table; a click after two seconds loads Title.
 */
using UnityEngine;

public class Win : MonoBehaviour {

	private int enemyAlive;
	private int unitAlive;

	private int score;
	private int unitsKilled;
	private float timeLived;

	// GUI
	public GUISkin theSkin;

	// audio
	public AudioClip soundWin, soundLose;

	private string winText = "Well Done!";

	// Use this for initialization
	void Start () {
		// PlayerPrefs.GetInt returns 0 for a missing key, so opening this scene with no saved
		// match shows zeros.
		enemyAlive = PlayerPrefs.GetInt("enemyAlive");
		unitAlive = PlayerPrefs.GetInt("unitAlive");
		score = PlayerPrefs.GetInt("lastScore");
		unitsKilled = PlayerPrefs.GetInt("lastUnitsKilled");
		timeLived = PlayerPrefs.GetFloat("lastTimeLived");

		playWin();
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetMouseButtonDown(0) && Time.timeSinceLevelLoad > 2f) {
			Application.LoadLevel("Title");
		}
	}

	void OnGUI() {
		GUI.skin = theSkin;

		// For the first 1.2 seconds the headline shows winText's starting text, then it switches
		// to the score.
		if (Time.timeSinceLevelLoad > 1.2f) {
			winText = "Score: " + score;
		}
		GUIStyle baseStyle = GUI.skin.label;
		int fontSize = 24;
		GUI.skin.button.fontSize = fontSize;
		GUI.skin.box.fontSize = fontSize;
		baseStyle.fontSize = fontSize;

		// show win/lose state
		GUI.Label(new Rect(Screen.width/2 - 75, 100, Screen.width-120, 100),  winText);
		
		// edit stat table
		string statsLabel = "Enemies Killed:\nEnemies Alive:\nTime Survived: \n";
		// This is the same style object as baseStyle, so size 16 also applies to later labels;
		// each OnGUI call sets it back to 24 first.
		GUIStyle statsLabelStyle = GUI.skin.label;
		fontSize = 16;
		GUI.skin.button.fontSize = fontSize;
		GUI.skin.box.fontSize = fontSize;
		statsLabelStyle.fontSize = fontSize;
		GUI.Label(new Rect(Screen.width/2 - 90, 220, Screen.width-120, 100),  statsLabel);


		// gather values for stats
		string curValues = unitsKilled + "\n" + enemyAlive + "\n" + Mathf.Round(timeLived/60) + " mins\n";
		// draw values
		GUIStyle valStyle = GUI.skin.label;
		fontSize = 16;
		GUI.skin.button.fontSize = fontSize;
		GUI.skin.box.fontSize = fontSize;
		valStyle.fontSize = fontSize;
		GUI.Label(new Rect(Screen.width/2 + 70, 220, Screen.width-120, 100),  curValues);


	}

	public void playWin() {
		audio.PlayOneShot(soundWin, 0.5f);
	}
	public void playLose() {
		audio.PlayOneShot(soundLose);
	}
}
