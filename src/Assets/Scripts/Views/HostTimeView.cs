/*
 * Displays a time value as formatted text in a view that follows a game object.
 */
using TMPro;
using UnityEngine;

public class HostTimeView : GameObjectFollower
{
    [SerializeField]
    private TextMeshProUGUI TimeText;

    public void SetTime( double time )
    {
        TimeText.text = FormattingHelpers.TimeToString( time, false );
    }
}
