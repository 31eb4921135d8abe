using UnityEngine;

/// <summary>
/// Button hook that opens its panel through MainMenu.
/// </summary>
public class PanelButton : MonoBehaviour
{
    [SerializeField]
    private UIPanel _panel;

    public void Press()
    {
        MainMenu.Instance.OpenPanel(_panel);
    }
}
