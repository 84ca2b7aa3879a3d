/*
 * Plays the game end to end through Game.Do, with the same commands a player types, then checks
 * the printed output, the scene and the scripts' fields. The constructor sends all console output
 * into a writer and calls Game.Begin. That reloads the title, which clears the scene, its
 * coroutines and any pending destroys. PlayerPrefs sit in a static dictionary and are not cleared
 * between tests. Every test starts a game by clicking at 512 288, the middle of the 1024 by 576
 * screen.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

// The game's jobs, played through the start's own scenes and typed commands, one test a job,
// then the rules they rest on. The engine's state is global: one class, run one test at a time.
public class JobTests {
	StringWriter output = new StringWriter();

	// the stats reports go to this machine, where the stats stand-in may listen
	static JobTests() {
		// Only the stats-report test starts a server on this port. In the other tests each report
		// fails, and the tests expect "Fail on req".
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:5081");
	}

	public JobTests() {
		// Everything the game and engine print, sounds included, lands here; Play returns all of
		// it so far, not just the last command's part.
		Console.SetOut(output);
		Game.Begin();
	}

	// runs the commands; what the game has printed so far
	string Play(params string[] commands) {
		foreach (string command in commands) {
			Game.Do(command);
		}
		return output.ToString();
	}

	/// <summary>
	/// Read afresh each time, since each scene load makes a new camera and a new Main.
	/// </summary>
	static Main main => Camera.main.GetComponent<Main>();

	// a unit set down at (x, y), told to stay there
	static void Place(Unit unit, float x, float y) {
		unit.transform.position = new Vector3(x, y, 0);
		unit.moveTo(unit.transform.position);
	}

	// frame by frame, until the condition holds or the seconds run out
	void Until(Func<bool> condition, float seconds) {
		// The condition is checked before each 0.02 s frame, so one that already holds runs no
		// frame. On timeout this returns without failing, and the asserts after it catch that.
		for (float t = 0; t < seconds && !condition(); t += Time.deltaTime) {
			Play("wait 0.02");
		}
	}

	[Fact]
	public void TitleClickStartsAGame() {
		Assert.Contains("== Title", Play("wait 1"));
		string shown = Play("click 512 288");
		Assert.Equal("Main", Engine.level);
		Assert.Contains("* Added 3 Trenches", shown);
		Assert.Contains("| Score: 0", shown);
	}

	[Fact]
	public void SetUpPlacesUnitsTrenchesAndTrees() {
		string shown = Play("click 512 288", "wait 1");
		Assert.All(GameObject.FindGameObjectsWithTag("Units"), u => Assert.Equal(new Vector3(-7.5f, 0, 0), u.transform.position));
		Assert.Equal(5, main.units.Count);
		Assert.Equal(3, main.trenches.Count);
		GameObject[] trees = GameObject.FindGameObjectsWithTag("Trees");
		Assert.Equal(6, trees.Length);
		foreach (GameObject tree in trees) {
			Vector3 at = tree.transform.position;
			Assert.InRange(at.x, -7, 7);
			Assert.InRange(at.y, -4, 4);
			Assert.All(main.trenches, trench => Assert.True(Vector3.Distance(at, trench.transform.position) >= 3));
		}
		Assert.Contains("* Scenery setup complete", shown);
		Assert.Contains("Sound: blip", shown);
		Assert.Contains("Fail on req", shown);
	}

	[Fact]
	public void AClickOnTheGroundMovesEveryUnitThereAtFourTenthsOutsideATrench() {
		// The click at x 195 lands at world x (195 - 512) × 10 / 576 ≈ -5.50 and y 0, from the
		// camera's orthographic size 5. After set-up the units stand at x -7.5.
		Play("click 512 288", "click 195 288", "wait 1");
		foreach (Unit unit in main.units) {
			Assert.InRange(unit.transform.position.x + 7.5f, 0.40f, 0.50f);
		}
		Assert.Equal(0.6f, main.moveTarget.position.z);
		Assert.InRange(main.moveTarget.position.x, -5.51f, -5.49f);
		Assert.True(main.moveTarget.right.y > 0.5f);
	}

	[Fact]
	public void EnemiesComeThreeAtOnceThenEveryFifteenSecondsAndHeadForTrenches() {
		Play("click 512 288", "wait 0.1");
		Assert.All(GameObject.FindGameObjectsWithTag("UnitsEnemy"), e => Assert.Equal(new Vector3(9.5f, 0, 0), e.transform.position));
		Assert.Equal(3, main.unitsEnemy.Count);
		Play("wait 6");
		Assert.All(main.unitsEnemy, e => Assert.True(e.transform.position.x < 9.4f));
		Play("wait 10");
		Assert.Equal(4, main.unitsEnemy.Count);
	}

	[Fact]
	public void AUnitShootsTheClosestFoeInRangeAndTheHitFlashesAndShowsOnTheBar() {
		Play("click 512 288");
		Unit enemy = main.unitsEnemy[0];
		Place(main.units[0], -2, 0);
		Place(enemy, 0.5f, 0);
		Until(() => enemy.health < 30, 4);
		Assert.Equal(0, (30 - enemy.health) % 5);
		Assert.Equal(Color.yellow, enemy.GetComponent<SpriteRenderer>().color);
		GameObject bar = Array.Find(Engine.scene.ToArray(), g => g.name == "Hitbar" && g.transform.position == enemy.transform.position + new Vector3(0, 0.22f, 0));
		Assert.Equal(enemy.health / 30, bar.transform.localScale.x);
		Assert.True(bar.GetComponent<SpriteRenderer>().enabled);
		Assert.Contains("Sound: hit", Play("wait 0.4"));
		Assert.Equal(Color.white, enemy.GetComponent<SpriteRenderer>().color);
	}

	[Fact]
	public void ADeadEnemyScoresTenAndADeadUnitNothing() {
		Play("click 512 288");
		Unit unit = main.units[0], enemy = main.unitsEnemy[0];
		Vector3 at = enemy.transform.position;
		unit.takeDamage(30);
		Assert.Contains("| Score: 0", Play("wait 0.1"));
		// The reference is kept, but a destroyed object compares equal to null through the
		// engine's == operator.
		Assert.True(unit == null);
		enemy.takeDamage(30);
		string shown = Play("wait 0.1");
		Assert.Contains("Sound: death", shown);
		Assert.Contains("| Score: 10", shown);
		Assert.True(enemy == null);
		Assert.NotSame(enemy, main.units[1].getClosestTarget(at, 1));
		Assert.Contains(Engine.scene, g => g.name == "Blood" && g.transform.position == new Vector3(at.x, at.y, 0.5f));
	}

	[Fact]
	public void ATrenchIsGreenWithAUnitInItWhereItMovesFullSpeedAndTakesLessDamage() {
		Play("click 512 288");
		Unit unit = main.units[0];
		SpriteRenderer trench = main.trenches[0].GetComponent<SpriteRenderer>();
		Place(unit, -4, 1);
		Play("wait 0.1");
		Assert.Equal(new Color(0.79f, 0.98f, 0.69f, 1f), trench.color);
		unit.takeDamage(5);
		// A 5-point hit in a trench leaves 27 here; the precision of 3 digits allows for float
		// error.
		Assert.Equal(27, unit.health, 3);
		unit.moveTo(new Vector3(-4, 4, 0));
		Play("wait 0.5");
		// After 0.5 s (25 frames) the unit has moved between 0.53 and 0.57 up from the trench's y
		// of 1.
		Assert.InRange(unit.transform.position.y - 1, 0.53f, 0.57f);
		Play("wait 3");
		Assert.Equal(Color.white, trench.color);
	}

	[Fact]
	public void TheHudShowsTitleAndScoreAndRestartGoesToTitle() {
		string shown = Play("click 512 288");
		Assert.Contains("| Trench War!\n| by\n|  BrivoLin\n| Restart\n| Score: 0", shown);
		// The engine stores this click's y as 576 - 92 = 484, and GUI.Button turns it back to 92
		// from the top before testing each button's rect.
		Play("click 70 92");
		Assert.Equal("Title", Engine.level);
	}

	[Fact]
	public void WhenNoUnitLivesTheStatsAreSavedAndSentAndTheOutroFollows() {
		Play("click 512 288");
		main.unitsEnemy[0].takeDamage(30);
		main.units.ForEach(unit => unit.takeDamage(30));
		// The level is still Main four seconds in, and the outro has loaded 1.1 s later, so the
		// switch falls between those two times.
		Play("wait 4");
		Assert.Equal("Main", Engine.level);
		Play("wait 1.1");
		Assert.Equal("Outro", Engine.level);
		Assert.Equal(10, PlayerPrefs.GetInt("lastScore"));
		Assert.Equal(1, PlayerPrefs.GetInt("lastUnitsKilled"));
		// Counts every failure printed since the test began, including the one at the start of the
		// game.
		Assert.Equal(3, output.ToString().Split("Fail on req").Length - 1);
		Play("wait 1.3");
		Assert.Contains("Score: 10", Engine.screen);
		Assert.Contains(Engine.screen, text => text.StartsWith("1\n"));
	}

	[Fact]
	public void TheOutroShowsTheSavedStatsAndTakesAClickOnlyAfterTwoSeconds() {
		PlayerPrefs.SetInt("lastScore", 40);
		PlayerPrefs.SetInt("lastUnitsKilled", 4);
		PlayerPrefs.SetInt("enemyAlive", 7);
		PlayerPrefs.SetFloat("lastTimeLived", 150);
		Engine.Load("Outro");
		string shown = Play("wait 1");
		Assert.Contains("Sound: win", shown);
		Assert.Contains("Well Done!", Engine.screen);
		// After Load, "wait 1" is 50 frames, so this click lands at 1.02 s and "wait 0.3" brings
		// 1.34 s. The second click below comes at about 2.36 s, past two seconds.
		Play("click 10 10", "wait 0.3");
		Assert.Equal("Outro", Engine.level);
		Assert.Contains("Score: 40", Engine.screen);
		Assert.Contains("4\n7\n2 mins\n", Engine.screen);
		Play("wait 1", "click 10 10");
		Assert.Equal("Title", Engine.level);
	}

	[Fact]
	public async Task StatsReportsAreAnsweredOrFailAndTheGameGoesOn() {
		// The server answers only inside this block. Disposing it stops it, so the second game's
		// reports fail while its enemies still spawn.
		await using (WebApplication server = StatsServer.Start(5081)) {
			Assert.Matches(@"\* SendProgress plat-\S+ count=1: ludum-29-plat-.+ count=\d", Play("click 512 288"));
		}
		string shown = Play("click 70 92", "click 512 288", "wait 1");
		Assert.Contains("Fail on req", shown);
		Assert.Contains("* Spawning enemy #2", shown);
	}

	[Fact]
	public void TheAttackRangeIsThreeAndFiveFromATrench() {
		Play("click 512 288");
		Unit unit = main.units[0], enemy = main.unitsEnemy[0];
		// Four apart on open ground is beyond range 3; the same four apart, with the unit in the
		// trench at (-4, 1), is within 5.
		Place(unit, -4, -3);
		Place(enemy, 0, -3);
		Play("wait 3");
		Assert.Equal(30, enemy.health);
		Place(unit, -4, 1);
		Place(enemy, 0, 1);
		Play("wait 3");
		Assert.True(enemy.health < 30);
	}

	[Fact]
	public void ABulletNeverHurtsItsOwnSideAndStopsOnATree() {
		Play("click 512 288", "wait 0.5");
		Unit unit = main.units[0], enemy = main.unitsEnemy[0];
		Place(unit, 0, 3);
		Place(enemy, 2.5f, 3);
		// The tree goes halfway between the unit and the enemy, on the line a bullet between them
		// flies.
		GameObject.FindGameObjectsWithTag("Trees")[0].transform.position = new Vector3(1.25f, 3, 0);
		// the target dies in the shooter's first wind-up: the bullet stays at its muzzle, on the other enemy
		Unit target = main.units[1], shooter = main.unitsEnemy[1], other = main.unitsEnemy[2];
		Place(target, 0, -3.5f);
		Place(shooter, 2.5f, -3.5f);
		Place(other, 2.7f, -3.5f);
		FieldInfo firing = typeof(Unit).GetField("firing", BindingFlags.NonPublic | BindingFlags.Instance);
		Until(() => (bool) firing.GetValue(shooter), 3);
		target.takeDamage(30);
		Play("wait 2");
		Assert.Equal(30, other.health);
		Assert.True(unit.health == 30 && enemy.health == 30);
	}

	[Fact]
	public void AtMostTenEnemiesLiveAndTheDeadAreReplaced() {
		Play("click 512 288");
		// All units go to the bottom-left corner, about 17 from where enemies appear at (9.5, 0).
		main.units.ForEach(unit => Place(unit, -7, -4));
		for (int i = 0; i < 30 && GameObject.FindGameObjectsWithTag("UnitsEnemy").Length < 10; i++) {
			Play("wait 5");
		}
		Assert.Equal(10, GameObject.FindGameObjectsWithTag("UnitsEnemy").Length);
		Unit one = main.unitsEnemy[0], two = main.unitsEnemy[1], last = main.unitsEnemy[9];
		// eight fall as a pathing round begins: the list shrinks under it, and the rounds go on
		FieldInfo target = typeof(Unit).GetField("lastTarget", BindingFlags.NonPublic | BindingFlags.Instance);
		Until(() => output.ToString().Contains("Current count: 10"), 20);
		Place(last, 8, -3.5f);
		// The test waits until the private lastTarget of the last enemy differs from where it was
		// placed.
		Until(() => (Vector3) target.GetValue(last) != last.transform.position, 8);
		main.unitsEnemy.GetRange(0, 8).ForEach(enemy => enemy.takeDamage(100));
		Play("wait 3");
		Place(last, 8, -3.5f);
		Play("wait 7");
		Assert.NotEqual(new Vector3(8, -3.5f, 0), last.transform.position);
		// After 100 more seconds, the first two enemies are gone and ten live again, so the dead
		// are replaced up to the cap.
		Play("wait 100");
		Assert.True(one == null && two == null);
		Assert.Equal(10, GameObject.FindGameObjectsWithTag("UnitsEnemy").Length);
	}
}
