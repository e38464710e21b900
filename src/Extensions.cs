using UnityEngine.UI;
using UnityEngine.Events;

public static class Extensions
{
	//Capitalize the first character and make the rest lowercase.
	public static string FirstToUpper(this string str)
	{
		return str.Substring(0, 1).ToUpper() + str.Substring(1).ToLower();
	}

	//Add or replace a listener to a Button.ButtonClickedEvent
	public static Button.ButtonClickedEvent CreateEvent(this Button.ButtonClickedEvent e, UnityAction a)
	{
		if (a != null)
		{
			e.RemoveListener(a);
			e.AddListener(a);
		}

		return e;
	}
}
