/*
 * Turns typed lines into engine frames and prints, after each good command, the scene's name and
 * the texts the GUI drew in the last frame. Begin gives Build to the engine as its scene builder
 * and loads the title, so it must come before any command. Every later load, asked for by a
 * script, empties the scene and calls Build with the scene's name. Build makes a camera holding
 * that scene's script and fills the script's fields.
 */
using System;
using System.Globalization;
using UnityEngine;

// The host's part: builds the scenes that the scripts load, as the Unity scenes and prefabs held them,
// and runs frames from typed commands: "click X Y" (screen pixels from the top-left) and "wait SECONDS".
public static class Game {

	public static void Main() {
		Begin();
		string line;
		while ((line = Console.ReadLine()) != null) {
			Do(line);
		}
	}

	public static void Begin() {
		Engine.build = Build;
		Engine.Load("Title");
	}

	// one command, then the scene's name and the texts on screen
	public static void Do(string line) {
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		float x = 0, y = 0;
		// The parse is culture-free, so "0.5" reads the same on any machine. A click costs two
		// frames: Click runs one with the button down, then this one runs with it up.
		if (words.Length == 3 && words[0] == "click" && Number(words[1], out x) && Number(words[2], out y)) {
			Engine.Click(x, y);
			Engine.Frame();
		} else if (words.Length == 2 && words[0] == "wait" && Number(words[1], out x)) {
			// Seconds become whole frames of 0.02 s, rounded: "wait 1" runs 50 frames, and zero or
			// negative seconds run none but still print the screen.
			for (int i = (int) Math.Round(x / Time.deltaTime); i > 0; i--) {
				Engine.Frame();
			}
		} else {
			Console.WriteLine("commands: click X Y, wait SECONDS");
			return;
		}
		Console.WriteLine("== " + Engine.level);
		foreach (string text in Engine.screen) {
			// Each line of a many-line text gets its own bar, so "a\nb" prints as "| a" and "| b".
			Console.WriteLine("| " + text.Replace("\n", "\n| "));
		}
	}

	static bool Number(string word, out float f) {
		return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out f);
	}

	static void Build(string level) {
		// The tag is what Camera.main finds. At z -10, the camera's click ray, which runs along
		// +z, meets the ground's face at z 1.
		GameObject camera = new GameObject("Main Camera", "MainCamera");
		camera.transform.position = new Vector3(0, 0, -10);
		camera.AddComponent<Camera>();
		camera.AddComponent<AudioSource>();
		if (level == "Title") {
			camera.AddComponent<Title>();
		} else if (level == "Main") {
			BuildMain(camera.AddComponent<Main>());
		} else if (level == "Outro") {
			Win win = camera.AddComponent<Win>();
			win.theSkin = new GUISkin();
			win.soundWin = Clip("win");
			win.soundLose = Clip("lose");
		}
	}

	static void BuildMain(Main main) {
		main.theSkin = new GUISkin();
		main.soundBlip = Clip("blip");
		main.soundDeath = Clip("death");

		// the prefabs, out of the scene
		GameObject bullet = new GameObject("Bullet", "Untagged", false);
		bullet.AddComponent<Projectile>();
		bullet.AddComponent<SpriteRenderer>();
		bullet.AddComponent<AudioSource>().clip = Clip("hit");
		bullet.AddComponent<Rigidbody2D>().mass = 0.4f; // flies 5 a second
		bullet.AddComponent<Collider2D>().radius = 0.05f;
		GameObject hitbar = new GameObject("Hitbar", "Untagged", false);
		hitbar.AddComponent<SpriteRenderer>();
		main.prefabUnit = Soldier("Unit", "Units", bullet, hitbar);
		main.prefabUnitEnemy = Soldier("Enemy", "UnitsEnemy", bullet, hitbar);
		main.prefabBlood = new GameObject("Blood", "Untagged", false).transform;
		GameObject tree = new GameObject("Tree", "Trees", false);
		tree.AddComponent<Collider2D>().radius = 0.3f;
		main.prefabSceneryTree = tree.transform;

		// the scene: the move marker, the ground the click ray hits, the trenches between the two sides
		main.moveTarget = new GameObject("Move Target").transform;
		GameObject ground = new GameObject("Ground");
		ground.transform.position = new Vector3(0, 0, 1);
		ground.AddComponent<Ground>();
		// With this size, the ray finds ground for clicks from x -10 to 10 and y -6 to 6.
		ground.AddComponent<Collider>().size = new Vector3(20, 12, 0);
		foreach (Vector3 at in new[] { new Vector3(-4, 1, 0), new Vector3(0, -1.5f, 0), new Vector3(4, 1, 0) }) {
			GameObject trench = new GameObject("Trench", "Trenches");
			trench.transform.position = at;
			trench.AddComponent<Trench>();
			trench.AddComponent<SpriteRenderer>();
			trench.AddComponent<Collider2D>().radius = 0.8f;
		}
	}

	static Unit Soldier(string name, string tag, GameObject bullet, GameObject hitbar) {
		GameObject soldier = new GameObject(name, tag, false);
		soldier.AddComponent<SpriteRenderer>();
		soldier.AddComponent<AudioSource>().clip = Clip("shot");
		soldier.AddComponent<Collider2D>().radius = 0.15f;
		Unit unit = soldier.AddComponent<Unit>();
		unit.prefabBullet = bullet.transform;
		unit.prefabHitbar = hitbar.transform;
		return unit;
	}

	/// <summary>
	/// Only the name is used: a playing sound prints it.
	/// </summary>
	static AudioClip Clip(string name) {
		return new AudioClip { name = name };
	}
}
