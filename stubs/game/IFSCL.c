/* Stand-in for the IFSCL game executable (IFSCL.exe) that the launcher installs from the game zip
 * and starts with Play: a native program, so that the launcher finds it running by its name and path
 * as it finds the game. It says it started, with its arguments, stays open ten seconds and exits. */
#include <stdio.h>
#include <unistd.h>

int main(int argc, char **argv)
{
	printf("IFSCL stand-in game started with arguments: ");
	for (int i = 1; i < argc; i++)
		printf(i > 1 ? " %s" : "%s", argv[i]);
	printf("\n");
	fflush(stdout);
	sleep(10);
	return 0;
}
