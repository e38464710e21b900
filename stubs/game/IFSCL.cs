// Stand-in for the IFSCL game executable (IFSCL.exe) that the launcher installs from the game zip
// and starts with Play: it only says it started, with its arguments, and exits.
using System;

public static class IFSCLStandIn
{
	public static int Main(string[] args)
	{
		Console.WriteLine("IFSCL stand-in game started with arguments: " + string.Join(" ", args));
		return 0;
	}
}
