using System;
using UnityEngine;
using UnityStandIn;

/// <summary>
/// Starts the game and reads commands from standard input, one a line (see README). Settings:
/// FB_GRAPH_FILE (the Facebook graph the stand-in answers from), PLAYERPREFS_FILE (the saved data),
/// --log (show the game's log on standard error).
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		if (Array.IndexOf(args, "--log") < 0) UnityEngine.Debug.writer = System.IO.TextWriter.Null;
		var session = new Session();
		Console.Write(session.Changes());
		string line;
		while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
		{
			if (line.Trim() == "quit") break;
			Console.Write(session.Execute(line));
		}
		return 0;
	}
}
