/*
 * Moves the parent panel to posUp or posDown with a 0.3 second tween, first killing any tween
 * already running on it. The controller's isActive turns on as soon as the move up starts, but
 * turns off only after the move down completes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DiscordWidgetButtonMove : MonoBehaviour
{
    public bool movedUp = false;
    public Vector3 posDown = Vector3.zero, posUp = Vector3.zero;
    public void OnClick()
    {
        transform.parent.transform.DOKill();
        if(!movedUp)
        {
            transform.parent.transform.DOLocalMove(posUp, 0.3f);
            DiscordWidgetController.instance.isActive = true;
        }
        else
        {
            transform.parent.transform.DOLocalMove(posDown, 0.3f).OnComplete(() => DiscordWidgetController.instance.isActive = false);

        }
    }
}
