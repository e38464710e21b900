/// <summary>
/// Serializable holder for a widget channel's position, id and name.
/// </summary>
[System.Serializable]
public class DiscordWidgetChannels
{
    public int position;
    public string id = "";
    public string name = "";
}
