/*
 * Builds a paged level-selection menu and slides between its pages. Setup clones a page template
 * and a level-button template, one button per database level, and fills each page with
 * _levelsPerPage buttons. SetActiveLevel then configures each button from save data.
 * measureDistances reads the spacing between the first two pages after layout. SwitchPage uses
 * that spacing to shift the shared pages parent by one page, and Refresh then updates the arrow
 * buttons and the page indicator.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LevelsUI : MonoBehaviour
{
    #region SERIALIZED
    [SerializeField]
    private LevelButton _levelButtonTemplate;
    [SerializeField]
    private RectTransform _pageTemplate;
    /// <summary>
    /// This is not serialized. Setup takes it as the parent of the page template, so every cloned
    /// page sits under it and all of them move together when it is shifted.
    /// </summary>
    private RectTransform _pagesParent;

    [SerializeField]
    private int _levelsPerPage;
    [SerializeField]
    private float _transitionSpeed = 1;
    #endregion

    #region GLOBAL
    private bool _setup;
    private CanvasGroup _canvas;
    public ReadOnlyCollection<LevelButton> Levels { get { return _levels.AsReadOnly(); } }
    #endregion

    #region NAVIGATION
    [SerializeField]
    private PageNavigator _pageNavi;
    private List<RectTransform> _pages = new List<RectTransform>();
    private List<LevelButton> _levels = new List<LevelButton>();
    /// <summary>
    /// Stays 0 until it is measured, and stays 0 for good when there are fewer than two pages.
    /// </summary>
    private float _pagesDistance;
    #endregion

    #region TRANSITION
    private bool _transitioning;
    /// <summary>
    /// SwitchPage changes this before the slide starts, so it already holds the destination page
    /// while the animation runs.
    /// </summary>
    private int _currentPage;
    #endregion

    #region BUTTONS
    [SerializeField]
    private GameObject _backButton;
    [SerializeField]
    private GameObject _nextButton;
    #endregion

    [Header("Tutorial")]
    [SerializeField]
    private int _tutorialId;
    [SerializeField]
    private TutorialManager.Tutorial.TargetType _tutorialStep;
    #region UNITY
    void Start()
    {
        // Setup must run before Refresh, because Refresh reads the page count that Setup builds.
        Setup();
        Refresh();
        // The first OnEnable came before Setup, so the first measure starts here.
        StartCoroutine(measureDistances());
    }

    void OnEnable()
    {
        // Skips the first enable, which Unity runs before Start. Later enables measure the page
        // spacing again and reload save data into the buttons.
        if (_setup)
        {
            StartCoroutine(measureDistances());
            SetActiveLevel();
        }
    }
    #endregion

    private void Refresh()
    {
        #region BUTTON VISIBILITY
        if (_nextButton)
        {
            // Example: with 3 pages, page index 2 hides the next arrow and page index 0 hides the
            // back arrow.
            if (_currentPage < _pages.Count - 1)
                _nextButton.SetActive(true);
            else
                _nextButton.SetActive(false);
        }

        if (_backButton)
        {
            if (_currentPage > 0)
                _backButton.SetActive(true);
            else
                _backButton.SetActive(false);
        }
        #endregion

        if (_pageNavi)
            _pageNavi.SwitchPage(_currentPage);
    }
    public void Setup()
    {
        // This guard makes Setup run only once. Setup is public and is also called from Start, and
        // a second run would clone every page and button again.
        if (_setup)
            return;

        _setup = true;

        _canvas = GetComponentInChildren<CanvasGroup>();

        int levels = MainMenu.Instance.Database.Levels.Length;
        int perPage = 0;

        RectTransform currentPage = null;
        _pagesParent = _pageTemplate.parent.GetComponent<RectTransform>();
        // The templates are hidden so that only the clones show; each clone is activated
        // explicitly.
        _levelButtonTemplate.gameObject.SetActive(false);
        _pageTemplate.gameObject.SetActive(false);

        for (int i = 0; i < levels; i++)
        {
            // perPage counts the free slots on the current page, and a new page is cloned when it
            // hits zero. Example: 10 levels with 4 per page give pages holding 4, 4 and 2 buttons.
            // If _levelsPerPage is 0 or less, every level gets its own page.
            if (perPage <= 0)
            {
                currentPage = Instantiate(_pageTemplate, _pagesParent);
                perPage = _levelsPerPage;
                currentPage.gameObject.SetActive(true);

                _pages.Add(currentPage);
            }

            perPage--;

            LevelButton newButton = Instantiate(_levelButtonTemplate, currentPage);

            newButton.gameObject.SetActive(true);

            _levels.Add(newButton);
        }

        if (_pageNavi)
            _pageNavi.Setup(_pages.Count);

        // Runs after the loop because it indexes _levels by database position.
        SetActiveLevel();

        // If the tutorial is unfinished, a step aimed at the first level button is inserted at the
        // front of that tutorial.
        if (!SaveManager.Instance.TutorialIsFinished(_tutorialId)) {
            _tutorialStep.SetNewTarget(_levels[0].transform);
            TutorialManager.Instance.GetTutorialById(_tutorialId).AddStepAt(_tutorialStep, 0);
        }
    }

    /// <summary>
    /// Set the correct scene an avtivity status for each button.
    /// </summary>
    private void SetActiveLevel()
    {
        // Button i is paired with database level i. This holds because Setup creates one button
        // per database level, in database order.
        int currentPlayerLevel = SaveManager.Instance.Data.Level;
        for (int i = 0; i < _levels.Count; i++)
        {
            LevelButton v = _levels[i];
            int costLimit = MainMenu.Instance.Database.Levels[i].PlayerCostLimit;
            string scene = MainMenu.Instance.Database.Levels[i].Scene.ToString();
            v.Setup(i, currentPlayerLevel, costLimit, scene);
        }
    }

    /// <summary>
    /// Computes the distance between 2 pages.
    /// </summary>
    IEnumerator measureDistances()
    {
        // Waiting for the end of the frame lets layout place the cloned pages first, so
        // anchoredPosition gives their real positions.
        yield return new WaitForEndOfFrame();
        
        if(_pages.Count > 1)
            _pagesDistance = (_pages[0].anchoredPosition - _pages[1].anchoredPosition).magnitude;
    }

    #region TRANSITION
    public void SwitchPage(bool next)
    {
        // The bounds check keeps the index within 0..Count-1. A request made during a running
        // slide is dropped, not queued.
        if ((next && _currentPage >= (_pages.Count - 1)) || (!next && _currentPage == 0))
            return;

        if (_transitioning)
            return;

        if (next)
        {
            _currentPage++;
        }
        else
        {
            _currentPage--;
        }

        StartCoroutine(transitionPage(next));
    }

    IEnumerator transitionPage(bool forward)
    {
        // Input to the menu is blocked for the whole slide and restored after Refresh.
        if (_canvas)
        {
            _canvas.blocksRaycasts = false;
            _canvas.interactable = false;
        }

        _transitioning = true;
        float lerp = 0;

        // Forward moves the parent left by one page spacing, which brings the next page into view;
        // backward moves it right.
        int dir = 1;
        if (!forward)
            dir = -1;

        Vector2 start = _pagesParent.anchoredPosition;
        Vector2 end = _pagesParent.anchoredPosition + (Vector2.left * _pagesDistance) * dir;
        while (_pagesParent.anchoredPosition != end)
        {
            // lerp grows by unscaled time multiplied by speed, so a slide takes about
            // 1/_transitionSpeed seconds (0.5 s at speed 2) even when timeScale is 0. Vector2.Lerp
            // clamps lerp at 1, so the position lands exactly on end and the loop exits.
            lerp += Time.unscaledDeltaTime * _transitionSpeed;
            _pagesParent.anchoredPosition = Vector2.Lerp(start, end, lerp);
            yield return null;
        }

        _transitioning = false;
        Refresh();

        if (_canvas)
        {
            _canvas.blocksRaycasts = true;
            _canvas.interactable = true;
        }
    }
    #endregion
}
