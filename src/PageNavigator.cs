using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One dot per page, made from a template; the dot of the current page is coloured.
/// </summary>
public class PageNavigator : MonoBehaviour
{
    [SerializeField]
    private Image _dotTemplate;

    [SerializeField]
    private Color _activeColor = Color.white;

    [SerializeField]
    private Color _inactiveColor = Color.gray;

    private List<Image> _dots = new List<Image>();

    public void Setup(int pages)
    {
        _dotTemplate.gameObject.SetActive(false);

        for (int i = 0; i < pages; i++)
        {
            Image dot = Instantiate(_dotTemplate, _dotTemplate.transform.parent);
            dot.gameObject.SetActive(true);
            _dots.Add(dot);
        }
    }

    public void SwitchPage(int page)
    {
        for (int i = 0; i < _dots.Count; i++)
            _dots[i].color = i == page ? _activeColor : _inactiveColor;
    }
}
