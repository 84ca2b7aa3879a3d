// A stand-in for Trench War!'s stats server, not the server: it keeps each stat that the game sends
// (a count stat adds up, a value stat keeps the last) and answers with the stat and its figure now.
// It listens on 127.0.0.1 only, on the port given (5080 by default); the game reaches it through
// the http_proxy setting.
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;

public static class StatsServer {

	public static void Main(string[] args) {
		Start(args.Length > 0 ? int.Parse(args[0]) : 5080).WaitForShutdown();
	}

	public static WebApplication Start(int port) {
		Dictionary<string, double> stats = new Dictionary<string, double>();
		WebApplication app = WebApplication.Create();
		app.MapGet("/api", (string stat, double? count, double? value) => {
			if (stat == null || (count == null) == (value == null)) {
				return Results.BadRequest("a stat, and a count or a value");
			}
			lock (stats) {
				stats[stat] = count == null ? value.Value : stats.GetValueOrDefault(stat) + count.Value;
				string answer = stat + " " + (count == null ? "value" : "count") + "=" + stats[stat];
				Console.WriteLine("kept " + answer);
				return Results.Text(answer);
			}
		});
		app.Urls.Add("http://127.0.0.1:" + port);
		app.Start();
		return app;
	}
}
