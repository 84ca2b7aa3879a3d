using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

// The jobs of shared/JOBS.md, played through the start's own scenes and typed commands.
// The engine's state is global: the tests are one class, run one at a time.
public class JobTests {
	StringWriter output = new StringWriter();

	// the stats reports go to this machine, where the stats stand-in may listen
	static JobTests() {
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:5081");
	}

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

	[Fact]
	public async Task StatsReportsAreAnsweredOrFailAndTheGameGoesOn() {
		WebApplication server = StatsServer.Start(5081);
		Assert.Matches(@"\* SendProgress plat-\S+ count=1: ludum-29-plat-.+ count=\d", Play("click 512 288"));
		await server.StopAsync();
		string shown = Play("click 70 92", "click 512 288", "wait 1");
		Assert.Contains("Fail on req", shown);
		Assert.Contains("* Spawning enemy #2", shown);
	}
}
