using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The single-player side of the grid panel: the match title, the special to take into battle and
/// the start button. Hidden in multiplayer.
/// </summary>
public class MatchMenuPanel : MonoBehaviour
{
    [SerializeField]
    private Text _title;

    [SerializeField]
    private Special[] _specials;

    [SerializeField]
    private Image _specialIcon;

    public void Setup(int level)
    {
        _title.text = level < 0 ? "CUSTOM BATTLE" : "LEVEL " + (level + 1);
    }

    /// <summary>
    /// Called by the special buttons; the picked special is the battle's special A.
    /// </summary>
    public void PickSpecial(int index)
    {
        GameDatabase.Match.SpecialA = _specials[index];
        _specialIcon.sprite = _specials[index].Icon;
    }
}
