/*
 * A table of translated rows (Patchkit, DiscordWidget) that Localization.getTranslation reads.
 */
public interface DB
{
	Row GetRow(string ID);
}
