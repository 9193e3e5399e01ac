/*
 * Shows a day number on a calendar cell and recolors its text and background from four flags:
 * today, selected, enable and gray. Each flag property and the date property ignore writes of the
 * value they already hold, so a redraw happens only on a real change. Values may be set before
 * Awake; Awake then caches the components, records the starting background color and applies
 * whatever state already exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace component {
	public class DateItemRenderer : MonoBehaviour, IDateItemRenderer
    {

        // 延迟复写UI
        private Button btn;
        private Text text_date;
        private Image bg;
        private Color defaultColor;
        private bool _today;
        private bool _selected;
        private bool _enable = true;
        private int _date;
        private bool _gray;

        void Awake ()
        {
            this.btn = this.transform.GetComponent<Button>();
            this.text_date = this.transform.GetComponentInChildren<Text>();
            this.bg = this.transform.GetComponent<Image > ();
            // Read before the first updateColor call, so the saved color is the prefab's own and
            // not a highlight.
            this.defaultColor = this.bg.color;
            this.updateColor();
            // Catches up on a date assigned before Awake, when the date setter had no text
            // component to write to; a zero or negative date leaves the text untouched.
            if (this.date > 0)
            {
                this.text_date.text = this.date.ToString();
            }
        }

        public bool today
        {
            get { return _today; }
            set
            {
                if (this._today == value)
                {
                    return;
                }
                this._today = value;
                this.updateColor();
            }
        }

        public bool selected
        {
            get { return _selected; }
            set
            {
                if (this._selected == value)
                {
                    return;
                }
                this._selected = value;
                this.updateColor();
            }
        }

        public bool enable
        {
            get { return _enable; }
            set {
                if (this._enable == value)
                {
                    return;
                }
                this._enable = value;
                this.updateColor();
                // Turning off the Button component as well stops a disabled cell from reacting to
                // clicks; the null check skips this before Awake has cached the Button.
                if (btn != null)
                {
                    this.btn.enabled = value;
                }
            }
        }

        public int date {
            get { return _date; }
            set {
                if (this._date == value)
                {
                    return;
                }
                this._date = value;
                if (text_date != null)
                {
                    this.text_date.text = value.ToString();
                }
            }
        }

        private void updateColor()
        {
            if (bg != null)
            {
                if (this.gray)
                {
                    this.text_date.color = Color.gray;
                }
                else
                {
                    this.text_date.color = Color.black;
                }

                // Background priority is selected, then today, then disabled, then the saved
                // default: a cell that is both selected and today turns yellow, and a disabled
                // cell that is today stays green.
                if (this.selected)
                {
                    this.bg.color = Color.yellow;
                }
                else if (this.today)
                {
                    this.bg.color = Color.green;
                }
                else if (!this.enable)
                {
                    this.bg.color = Color.gray;
                }
                else
                {
                    this.bg.color = this.defaultColor;
                }
            }
        }

        public bool gray
        {
            get { return _gray; }
            set
            {
                if (this._gray == value)
                {
                    return;
                }
                this._gray = value;
                this.updateColor();
            }
        }
	}
}
