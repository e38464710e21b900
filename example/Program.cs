/*
 * The start: builds the launcher's scene and plays it on the stand-in player, reading the typed
 * commands from standard input.
 */
using System;
using UnityEngine;

public static class Program
{
	public static int Main()
	{
		Application.version = "1.0.0";
		StandInPlayer.LoadScene(Scene.Build);
		return StandInPlayer.Run(Console.In);
	}
}
