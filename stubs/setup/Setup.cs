// Stand-in for the Rentavex launcher's setup program (RentavexSetup.exe, an installer the
// self-updater downloads and starts with /SP- /SILENT /NORESTART /LANG=xx): it only says it ran,
// with its arguments, and exits.
using System;

public static class RentavexSetupStandIn
{
	public static int Main(string[] args)
	{
		Console.WriteLine("Rentavex setup stand-in ran with arguments: " + string.Join(" ", args));
		return 0;
	}
}
