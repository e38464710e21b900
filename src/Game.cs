/*
 * The games the launcher manages; Nothing means no game is assigned.
 */
public enum Game
{
	Nothing = 0,
	IFSCL
}
