/*
 * Shows saved values from SaveManager in UI texts, one per configured element. It refreshes once
 * at Start and again whenever SaveManager raises OnDataChange, and the handler is removed in
 * OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class DataDisplayer : MonoBehaviour
{
    #region # CONFIG #
    [SerializeField]
    private Element[] _elements;

    [Serializable]
    private class Element
    {
        [SerializeField]
        private SaveManager.DataSet _data;

        [SerializeField]
        private Text _text;

        public SaveManager.DataSet Data { get { return _data; } }
        public Text Text { get { return _text; } }
    }

    #endregion

    #region # METHODS #

    private void Start()
    {
        SaveManager.Instance.OnDataChange += Refresh;
        Refresh();
    }

    private void OnDestroy()
    {
        SaveManager.Instance.OnDataChange -= Refresh;
    }

    private void Refresh()
    {
        // Each text shows its element's own Data.
        for (int i = 0; i < _elements.Length; i++)
        {
            Element element = _elements[i];
            if (element != null)
            {
                if (element.Text)
                {
                    // Values of zero or below show "0", because the "#,###" format would print an
                    // empty string for zero.
                    string saveString = "0";
                    int saveValue = SaveManager.Instance.GetData(element.Data);
                    if (saveValue > 0)
                    {
                        // Groups thousands, e.g. 1234567 becomes "1,234,567" with the current
                        // culture's separator.
                        saveString = saveValue.ToString("#,###");
                    }
                    element.Text.text = saveString;
                }
            }
        }
    }
	
	#endregion
}
