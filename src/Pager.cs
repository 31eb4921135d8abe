/*
 * Steps through a set of page objects one at a time and starts on the first whenever it is
 * enabled. Next and Previous move the index, and SetPage shows only that page, toggles the
 * navigation buttons, and swaps Next for Close on the last page.
 */
using UnityEngine;

public class Pager : MonoBehaviour
{
    [SerializeField]
    GameObject[] _pages;

    int _currentPage;
  
    [SerializeField]
    GameObject _closeButton;
    [SerializeField]
    GameObject _previousButton;
    [SerializeField]
    GameObject _nextButton;

    void OnEnable()
    {
       
        _currentPage = 0;
        SetPage();
    }

    void SetPage()
    {
        _closeButton.SetActive(false);
        _nextButton.SetActive(true );
        _previousButton.SetActive(true);
        
        if (_currentPage >= _pages.Length - 1)
        {
            _nextButton.SetActive(false);
            _closeButton.SetActive(true);
        }
        if (_currentPage <= 0)
        {
            _previousButton.SetActive(false); 
        }

        // An index past either end is clamped back, and the return skips the loop, so the page
        // shown stays as it was.
        if (_currentPage >= _pages.Length)
        {
            _currentPage = _pages.Length - 1;
            return;
        }
        else if(_currentPage < 0)
        {
            _currentPage = 0;
            return;
        }

        for (int i = 0; i < _pages.Length; i++)
        {
            if (i == _currentPage)
                _pages[i].SetActive(true);
            else
                _pages[i].SetActive(false);
        }
    }

    public void Next()
    {
        _currentPage++;
        SetPage();
    }

    public void Previous()
    {
        _currentPage--;
        SetPage();
    }
}
