/*
 * Shows one Discord widget channel. Setup stores the channel data and shows its name. AddMember
 * records a member, reveals the user list, and spawns a copy of the given prefab under it, named
 * after the member and filled in through DiscordWidgetMemberUI.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
[System.Serializable]
public class DiscordWidgetChannelUI : MonoBehaviour
{
    public Text channelName;
    public Transform usersList;
    public DiscordWidgetChannels channelData;
    public void Setup(DiscordWidgetChannels _channelData)
    {
        StopAllCoroutines();
        channelData = _channelData;
        channelName.text = channelData.name;
    }
    public void AddMember(DiscordWidgetMembers member, GameObject memberPrefab)
    {
        membersList.Add(member);
        usersList.gameObject.SetActive(true);
        GameObject newMemberBtn = Instantiate(memberPrefab, usersList);
        newMemberBtn.SetActive(true);
        newMemberBtn.name = member.username;
        newMemberBtn.GetComponent<DiscordWidgetMemberUI>().Setup(member);
    }
    public List<DiscordWidgetMembers> membersList = new List<DiscordWidgetMembers>();
}
