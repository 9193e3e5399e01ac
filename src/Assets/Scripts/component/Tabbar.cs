/*
 * Keeps one selected tab among the child Toggles and styles its label bold in selectedColor, while
 * the other labels stay normal in normalColor. Awake collects the Toggles and measures their
 * spacing. Setting dataProvider labels them, cloning the last Toggle along that spacing when there
 * are more labels than Toggles and hiding any surplus. User toggling reaches onToggleValueChanged,
 * which sets selectedIndex and raises onSelectedChanged. updateSelected flips isOn under the
 * ignoreToggleEvent flag so its own changes are not handled as clicks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace component
{
    [AddComponentMenu("Tabbar")]
    public class Tabbar : MonoBehaviour
    {
        /// <summary>
        /// Raised only through user toggling, not when selectedIndex is set in code.
        /// </summary>
        public delegate void OnSelectedChanged(int newSelectedIndex, int lastSelectedIndex);
        public OnSelectedChanged onSelectedChanged;

        public Color normalColor = Color.black;
        public Color selectedColor = Color.white;
        /// <summary>
        /// Spacing between neighbouring tabs along one axis, used to place cloned Toggles.
        /// </summary>
        private Vector3 offset;
        private bool inited;
        private bool hasText;
        private List<Toggle> btns = new List<Toggle>();
        /// <summary>
        /// How many tabs are in use: the label count once dataProvider is set, otherwise every
        /// Toggle found in Awake.
        /// </summary>
        private int numTabs;

        private Toggle selectedToggle;

        /// <summary>
        /// Set while updateSelected changes isOn so the resulting onValueChanged callbacks are
        /// ignored.
        /// </summary>
        private bool ignoreToggleEvent;

        private int _selectedIndex;

        private string[] _dataProvider;


        void Awake()
        {
            // Toggles are taken in hierarchy order; the spacing reads btns[1], so at least two
            // Toggles must exist.
            Toggle[] toggles = GetComponentsInChildren<Toggle>();
            foreach (Toggle toggle in toggles)
            {
                toggle.onValueChanged.AddListener(onToggleValueChanged);
                btns.Add(toggle);
            }
            //计算位置偏移值
            offset = btns[1].transform.localPosition - btns[0].transform.localPosition;
            // Only the larger axis of the spacing is kept, so (120, 3, 0) becomes (120, 0, 0).
            if (Mathf.Abs(offset.x) > Mathf.Abs(offset.y))
            {
                offset.y = 0;
            }
            else
            {
                offset.x = 0;
            }
            hasText = btns[0].transform.GetComponentInChildren<Text>() != null;
            inited = true;
            // Labels assigned before Awake were stored without being applied, and they take effect
            // here.
            if (dataProvider != null)
            {
                updateDataProvider();
            }
            else
            {
                numTabs = btns.Count;
            }
        }

        private void onToggleValueChanged(bool value)
        {
            if (ignoreToggleEvent)
            {
                return;
            }
            int lastIndex = selectedIndex;
            for (int i = 0; i < btns.Count; i++)
            {
                Toggle toggle = btns[i];
                // Hidden tabs sit at the end of the list, so the scan stops at the first inactive
                // one.
                if (!toggle.gameObject.activeSelf)
                {
                    break;
                }
                if (toggle.isOn)
                {
                    // The first Toggle found on wins; the setter calls updateSelected, which turns
                    // the previous one off.
                    selectedIndex = i;
                    if (onSelectedChanged != null && selectedIndex != lastIndex)
                    {
                        onSelectedChanged(selectedIndex, lastIndex);
                    }

                    return;
                }
            }
            // With no Toggle on, the selection falls back to the first tab without raising the
            // event.
            selectedIndex = 0;
        }

        public int selectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (value == _selectedIndex)
                {
                    return;
                }
                // Negative values become 0, and values at or past numTabs are reset to 0 in
                // updateSelected, so with three tabs setting 5 selects tab 0.
                if (value < 0)
                {
                    value = 0;
                }
                _selectedIndex = value;
                updateSelected();
            }
        }

        /// <summary>
        /// 设置按钮文本数据
        /// </summary>
        /// <param name="dataProvider"></param>
        public string[] dataProvider
        {
            get { return _dataProvider; }
            set
            {
                _dataProvider = value;
                // The tab count is recorded even before Awake, so the selection clamp works once
                // the labels are applied.
                numTabs = value.Length;
                updateDataProvider();
            }
        }

        private void updateDataProvider()
        {
            if (!inited || dataProvider == null)
            {
                return;
            }
            Toggle lastToggle = btns[btns.Count - 1];
            while (btns.Count < dataProvider.Length)
            {
                // Clones copy the last Toggle and sit one offset past it, so with three Toggles
                // and five labels, two clones fill the fourth and fifth slots.
                Toggle toggle = Instantiate<Toggle>(lastToggle);
                toggle.transform.SetParent(lastToggle.transform.parent, false);
                toggle.transform.localPosition = lastToggle.transform.localPosition + offset;
                toggle.onValueChanged.AddListener(onToggleValueChanged);
                lastToggle = toggle;
                btns.Add(toggle);
            }
            if (btns.Count > dataProvider.Length)
            {
                // Surplus Toggles are hidden, not destroyed, and are reused if a later list is
                // longer.
                for (int i = dataProvider.Length; i < btns.Count; i++)
                {
                    Toggle toggle = btns[i];
                    if (toggle.gameObject.activeSelf)
                    {
                        toggle.gameObject.SetActive(false);
                    }
                }
            }
            for (int i = 0; i < dataProvider.Length; i++)
            {
                Toggle toggle = btns[i];
                if (!toggle.gameObject.activeSelf)
                {
                    toggle.gameObject.SetActive(true);
                }
                Text firstText = toggle.transform.GetComponentInChildren<Text>();
                if (firstText == null)
                {
                    continue;
                }
                firstText.text = dataProvider[i];
                // Every label is reset to the normal style here, and updateSelected then restyles
                // the selected one.
                if (firstText.fontStyle != FontStyle.Normal)
                {
                    firstText.fontStyle = FontStyle.Normal;
                }
                if (firstText.color != normalColor)
                {
                    firstText.color = normalColor;
                }
            }
            updateSelected();
        }

        private void updateSelected()
        {
            if (!inited)
            {
                return;
            }
            ignoreToggleEvent = true;
            // Covers a shortened label list or an out-of-range value from the setter.
            if (_selectedIndex >= numTabs)
            {
                _selectedIndex = 0;
            }

            Text firstText;
            if (selectedToggle != null)
            {
                if (selectedToggle.isOn)
                {
                    selectedToggle.isOn = false;
                }
                firstText = selectedToggle.transform.GetComponentInChildren<Text>();
                if (firstText != null)
                {
                    firstText.fontStyle = FontStyle.Normal;
                    firstText.color = normalColor;
                }
            }
            // Uses the getter, which now returns the clamped index.
            selectedToggle = btns[selectedIndex];
            if (!selectedToggle.isOn)
            {
                selectedToggle.isOn = true;
            }
            firstText = selectedToggle.transform.GetComponentInChildren<Text>();
            if (firstText != null)
            {
                firstText.fontStyle = FontStyle.Bold;
                firstText.color = selectedColor;
            }
            ignoreToggleEvent = false;
        }
    }
}
