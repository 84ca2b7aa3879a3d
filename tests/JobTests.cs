using System;
using System.IO;
using UnityEngine;
using Xunit;

// The jobs of shared/JOBS.md, played through the start's own scenes and typed commands.
// The engine's state is global: the tests are one class, run one at a time.
public class JobTests {
	StringWriter output = new StringWriter();

	public JobTests() {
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

	[Fact]
	public void TitleClickStartsAGame() {
		Assert.Contains("== Title", Play("wait 1"));
		string shown = Play("click 512 288");
		Assert.Equal("Main", Engine.level);
		Assert.Contains("* Added 3 Trenches", shown);
		Assert.Contains("| Score: 0", shown);
	}
}
