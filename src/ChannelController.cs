/*
 * Destroys the tip text's object and the channel tags object on Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class ChannelController : MonoBehaviour
{

	public Text changeTip;

	public GameObject ChannelTags;

	private void Awake()
	{
		Destroy(changeTip.gameObject);
		Destroy(ChannelTags);
	}
}
