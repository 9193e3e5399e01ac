/*
 * Implements a month calendar: a row of 7 weekday labels above a 6×7 grid of 42 date cells, built
 * in Awake by cloning the first label and the first IDateItemRenderer child. The prev/next buttons
 * move displayedYear and displayedMonth within minYear..maxYear and raise onDateScroll. Clicking a
 * cell toggles its selection in single or multiple mode and raises onDateSelectChanged. Property
 * setters store their value and call invalidate, which hands validate to TimerUtils. validate does
 * nothing until Awake has finished; it redraws the weekday header only when dayTextDirty is set,
 * then setDateText fills the cells for the previous, current and next month, and setDateProperty
 * marks today, the selection and disabled dates.
 */
using System.Collections.Generic;
using System;
using common;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace component
{
	/** 用于表示起起时结束时间 **/
	public struct DateRange
	{
		/** 具体时间 **/
		public DateTime date;
		/** 范围时间的起始时间 **/
		public DateTime rangeStart;
		/** 范围时间的结束时间 **/
		public DateTime rangeEnd;
		
		/// <summary>
		/// setDateProperty treats DateTime.MinValue as unset: a MinValue date is ignored, a range
		/// with both ends MinValue is ignored, and a range with one end MinValue is open on that
		/// side.
		/// </summary>
		public DateRange( DateTime date, DateTime rangeStart, DateTime rangeEnd ) {
			this.date = date;
			this.rangeStart = rangeStart;
			this.rangeEnd = rangeEnd;
		}
	}
	public class DateChooser : MonoBehaviour
	{
		
		private NumericStepper numericStepper;

		/// <summary>
		/// The header labels, where index i is grid column i.
		/// </summary>
		List<Text> dayTexts = new List<Text> ();
		/// <summary>
		/// The date cells in row-major order: index = row * 7 + column.
		/// </summary>
		List<IDateItemRenderer> dateTexts = new List<IDateItemRenderer> ();
		/// <summary>
		/// Starts true so the first validate writes the header.
		/// </summary>
		bool dayTextDirty = true;

		private const int FIELD_NUM = 42; // = 6 weeks

		// 显示周名称的数组
		string[] _dayNames = new string[]{"日", "一", "二" , "三" , "四" , "五", "六"};
		// 显示月名称的数组
		string[] _monthNames = new string[]{"一月", "二月", "三月", "四月", "五月", "六月", "七月", "八月", "九月", "十月", "十一月", "十二月"};
		// 控件上显示的最大年份。
		int _maxYear = 2100;
		// 控件上显示的最小年份。
		int _minYear = 1900;
		// 标记是否显示今日。
		bool _showToday = true;
		// 标记上月和下月是否显示
		bool _showExtralDay = true;
		// 选择的日期
		List<DateTime> _selectedDates = new List<DateTime>();

		/// <summary>
		/// Weekday numbers as in DayOfWeek (0 = Sunday); setDateProperty turns each one into a grid
		/// column.
		/// </summary>
		int[] _disabledDays = new int[0];
		DateRange[] _disabledRanges = new DateRange[0];
		/// <summary>
		/// -1 means no month has been chosen yet; Awake falls back to today's month only while both
		/// values are still -1.
		/// </summary>
		int _displayedYear = -1;
		int _displayedMonth = -1;
		/// <summary>
		/// The DayOfWeek number shown in column 0; the default 0 puts Sunday first.
		/// </summary>
		int _firstDayOfWeek;

		bool inited = false;

		private void Awake()
		{
			float dayWidth = 0;
			RectTransform date1 = null;
			foreach(RectTransform trans in this.transform.GetComponentsInChildren<RectTransform> ()) {
				switch(trans.name) {
				case "btn_prev_month":
					btn_prev_month = trans.GetComponent<Button>();
					btn_prev_month.onClick.AddListener(prevClickHandler);
					break;
				case "btn_next_month":
					btn_next_month = trans.GetComponent<Button>();
					btn_next_month.onClick.AddListener(nextClickHandler);
					break;
				case "btn_prev_year":
					btn_prev_year = trans.GetComponent<Button>();
					btn_prev_year.onClick.AddListener(prevYearClickHandler);
					break;
				case "btn_next_year":
					btn_next_year = trans.GetComponent<Button>();
					btn_next_year.onClick.AddListener(nextYearClickHandler);
					break;
				case "text_display":
					text_display = trans.GetComponent<Text>();
					break;
				case "text_day1":
					text_day1 = trans.GetComponent<Text>();
					dayTexts.Add(text_day1);
					// This width spaces the cloned header labels.
					dayWidth = trans.rect.width;
					// The template colour, restored by setDayText on columns that are not
					// weekends.
					dayColor = text_day1.color;
					break;
				}
			}
			// The first renderer found becomes the template for all 42 cells; a missing renderer
			// is an exception, not an empty grid.
			IDateItemRenderer item = GetComponentInChildren<IDateItemRenderer>();
			if(item == null) {
				throw new Exception("子项必须实现IDateItemRenderer接口");
			}
			date1 = (item as MonoBehaviour).transform as RectTransform;
			Vector3 offsetX = new Vector3(dayWidth, 0, 0);
			while(dayTexts.Count < 7) {
				Text text = Instantiate (text_day1);
				text.transform.SetParent(this.transform, false);
				// Clone n sits n label widths to the right of the template.
				text.transform.localPosition = text_day1.transform.localPosition + offsetX * dayTexts.Count;
				dayTexts.Add(text);
			}

			// 初始化日期项
			Vector3 lineYHeight = new Vector3(0, date1.rect.height, 0);
			Vector3 lineXWidth = new Vector3(date1.rect.width, 0, 0);
			dateTexts.Add(item);
			createClickEventTrigger(date1);
			while(dateTexts.Count < FIELD_NUM) {
				RectTransform ctl = Instantiate (date1);
				IDateItemRenderer itemRenderer = ctl.GetComponent<IDateItemRenderer>();
				ctl.transform.SetParent(this.transform, false);
				// Rows grow downward: when Count is 9, the cell is placed at column 2, row 1, that
				// is, 2 widths right and 1 height down.
				ctl.transform.localPosition = date1.localPosition + lineXWidth * (dateTexts.Count % 7) - lineYHeight * (dateTexts.Count / 7);
				dateTexts.Add(itemRenderer);
				createClickEventTrigger(ctl);
			}
			
			inited = true;

			// A month set through setMonth before Awake is kept.
			if(displayedYear == -1 && displayedMonth == -1) {
				DateTime today = DateTime.Today;
				setMonth(today.Year, today.Month);
			}
			
			invalidate();
		}

		/// <summary>
		/// Reuses an existing PointerEventTrigger or adds one, and replaces any previous click
		/// handler on it.
		/// </summary>
		private void createClickEventTrigger(Transform t) {
			PointerEventTrigger trigger = t.GetComponent<PointerEventTrigger>();
			if(trigger == null) {
				trigger = t.gameObject.AddComponent<PointerEventTrigger>();
			}
			trigger.onClickHandler = itemClickHandler;
		}

		public OnDateSelectChanged onDateSelectChanged;
		public OnDateScroll onDateScroll;

		private void itemClickHandler(PointerEventData eventData) 
		{
			if(eventData.pointerPress == null) { return; }
			IDateItemRenderer cell = eventData.pointerPress.GetComponent<IDateItemRenderer>();
			// Disabled cells and gray cells, which hold days of the neighbouring months, cannot be
			// selected.
			if(cell == null || cell.enable == false) {
				return;
			}
			// if dates are disabled.
			if(cell.gray) { return; }
			// In multiple mode, a click adds or removes only the matching date; removing a date
			// leaves selectedDate as MinValue even if other dates stay selected.
			if(allowMultipleSelection)	{
				if(!cell.selected) {
					_selectedDate = new DateTime(this.displayedYear, this.displayedMonth, cell.date);
					_selectedDates.Add(_selectedDate);
				} else {
					foreach(DateTime d in _selectedDates) {
						if(d.Year == this.displayedYear && d.Month == this.displayedMonth && d.Day == cell.date) {
							_selectedDates.RemoveAt(_selectedDates.IndexOf(d));
							break;
						}
					}
					_selectedDate = DateTime.MinValue;
				}
			} else {
				if(!cell.selected) {
					// In single mode, the previous cell is cleared only when it is in the
					// displayed month. Its index is firstDayIndex + day - 1; when the month starts
					// in column 2, day 10 is cell 11.
					if(_selectedDate != DateTime.MinValue && _selectedDate.Year == this.displayedYear && _selectedDate.Month == this.displayedMonth) {
						DateTime firstDay = new DateTime(this.displayedYear, this.displayedMonth, 1);
						int firstDayIndex = (int)firstDay.DayOfWeek - firstDayOfWeek;
						if (firstDayIndex < 0) {
							firstDayIndex = firstDayIndex + 7;
						}
						dateTexts[firstDayIndex + _selectedDate.Day - 1].selected = false;
					}
					_selectedDate = new DateTime(this.displayedYear, this.displayedMonth, cell.date);
					_selectedDates = new List<DateTime>();
					_selectedDates.Add(_selectedDate);
				} else {
					_selectedDate = DateTime.MinValue;
					_selectedDates = new List<DateTime>();
				}
			}
			// Only this cell's visual state is flipped; the grid is not rebuilt.
			cell.selected = !cell.selected;
			
			if(onDateSelectChanged != null) {
				onDateSelectChanged();
			}
		}

		/// <summary>
		/// The year steps are bounded by maxYear and minYear, and onDateScroll fires only when the
		/// year actually changed.
		/// </summary>
		private void nextYearClickHandler() {
			if(displayedYear < maxYear) {
				displayedYear++;
				scrollCallback();
			}
		}

		private void prevYearClickHandler() {
			if(displayedYear > minYear) {
				displayedYear--;
				scrollCallback();
			}
		}

		/// <summary>
		/// December moves to January of the next year only while that year is still below maxYear.
		/// </summary>
		private void nextClickHandler() {
			if(displayedMonth == 12) {
				if(maxYear > displayedYear) {
					displayedYear++;
					displayedMonth = 1;
				} else {
					return;
				}
			} else {
				displayedMonth++;
			}
			scrollCallback();
		}

		private void prevClickHandler() {
			if(displayedMonth == 1) {
				if(minYear < displayedYear) {
					displayedYear--;
					displayedMonth = 12;
				} else {
					return;
				}
			} else {
				displayedMonth--;
			}
			scrollCallback();
		}

		private void scrollCallback() {
			if(onDateScroll!= null) {
				onDateScroll();
			}
		}

		#region public properties

		/// <summary>
		/// Needs at least 7 names with index 0 for Sunday; setDayText rotates them by
		/// firstDayOfWeek.
		/// </summary>
		public string[] dayNames {
			get { return _dayNames; }
			set {
				_dayNames = value;
				if(_dayNames == null || _dayNames.Length < 7) {
					throw new Exception("数组的长度应该为7");
				}
				dayTextDirty = true;
				invalidate();
			}
		}

		/// <summary>
		/// Needs at least 12 names.
		/// </summary>
		public string[] monthNames {
			get { return _monthNames; }
			set {
				_monthNames = value;
				if(_monthNames == null || _monthNames.Length < 12) {
					throw new Exception("数组的长度应该为12");
				}
				invalidate();
			}
		}
		
		/// <summary>
		/// minYear and maxYear are checked only by the navigation handlers; setting them neither
		/// clamps displayedYear nor redraws.
		/// </summary>
		public int maxYear {
			get { return _maxYear; }
			set { _maxYear = value; }
		}
		
		public int minYear {
			get { return _minYear; }
			set { _minYear = value; }
		}

		public bool showToday {
			get { return _showToday; }
			set { _showToday = value; invalidate(); }
		}
		
		public bool showExtralDay {
			get { return _showExtralDay; }
			set { _showExtralDay = value; invalidate(); }
		}

		/// <summary>
		/// Turning multiple selection off reduces the list to selectedDate, or to an empty list
		/// when no date is selected.
		/// </summary>
		public bool allowMultipleSelection {
			get { return _allowMultipleSelection; }
			set {
				_allowMultipleSelection = value;
				if(!value) {
					if(selectedDate != DateTime.MinValue) {
						_selectedDates = new List<DateTime>();
						_selectedDates.Add(selectedDate);
					} else {
						_selectedDates = new List<DateTime>();
					}
					invalidate();
				}
			}
		}

		// selectedDate has a special rule, difference from selectedDates...
		public DateTime selectedDate {
			// Installs an empty list through the selectedDates setter and then adds value to that
			// same list object, so selectedDates ends up holding exactly value.
			get { return _selectedDate; } 
			set { 
				if(value == DateTime.MinValue) {
					this.selectedDates = new List<DateTime>();
				} else {
					this.selectedDates = new List<DateTime>(); 
					this.selectedDates.Add(value);
				}
				_selectedDate = value;
			}
		}
		private bool _allowMultipleSelection;
		private DateTime _selectedDate;
		
		public List<DateTime> selectedDates {
			get { return _selectedDates; }
			// The given list is kept by reference, null becomes an empty list, and selectedDate
			// becomes the last element, so a list ending in day 9 makes day 9 the selected date.
			set {
				_selectedDates = value;
				_selectedDate = DateTime.MinValue;
				if(value == null) {
					_selectedDates = new List<DateTime>();
				} else if(value.Count > 0) {
					_selectedDate = value[value.Count - 1];
				}
				invalidate();
			}
		}

		public int[] disabledDays {
			get { return _disabledDays; }
			// Null is stored as an empty array so the drawing loops need no null check.
			set { _disabledDays = value; if(_disabledDays == null) { _disabledDays = new int[0]; } invalidate(); }
		}
		
		public DateRange[] disabledRanges {
			get { return _disabledRanges; }
			set { _disabledRanges = value; if(_disabledRanges == null) { _disabledRanges = new DateRange[0]; } invalidate(); }
		}
		
		public int displayedYear {
			get { return _displayedYear; }
			set { _displayedYear = value; invalidate(); }
		}
		
		public int displayedMonth {
			get { return _displayedMonth; }
			// Only months 1 to 12 are accepted.
			set { if(value < 1 || value > 12) { throw new Exception("无效的月份：" + value.ToString() ); } _displayedMonth = value; invalidate(); }
		}
		
		/// <summary>
		/// Sets both fields with a single invalidate and no range check, and does nothing when the
		/// month is unchanged.
		/// </summary>
		public void setMonth(int year, int month) {
			if(_displayedYear == year && _displayedMonth == month) {
				return;
			}
			_displayedYear = year;
			_displayedMonth = month;
			invalidate();
		}

		public int firstDayOfWeek {
			get { return _firstDayOfWeek; }
			set {
				_firstDayOfWeek = value;
				// The header has to be rotated again, so dayTextDirty is set.
				dayTextDirty = true;
				invalidate();
			}
		}

		#endregion
		
		#region private methods

		/// <summary>
		/// Rotates the names so that column 0 shows firstDayOfWeek: with 1, the header reads Monday
		/// through Saturday and then Sunday. Columns that fall on weekday 0 or 6 are painted red.
		/// </summary>
		private void setDayText() {
			string[] tempDayNames = new string[7];
			if(firstDayOfWeek > 0) {
				int i = firstDayOfWeek;
				int index = 0;
				
				for(; i < 7; i++) {
					tempDayNames[index++] = dayNames[i];
				}
				i = 0;
				for(; i < firstDayOfWeek; i++) {
					tempDayNames[index++] = dayNames[i];
				}
			} else {
				tempDayNames = dayNames;
			}
			
			for(int i = 0; i < 7; i++) {
				Text label = dayTexts[i];
				int dayOfWeek = (this.firstDayOfWeek + i) % 7;
				if(dayOfWeek==6 || dayOfWeek==0) {
					if(label.color != Color.red) {
						label.color = Color.red;
					}
				} else if(label.color != dayColor) {
					label.color = dayColor;
				}
				label.text = tempDayNames[i];
			}
		}
		private Color dayColor;
		
		private void setDateText() {
			DateTime monthFirstDay = new DateTime(displayedYear, displayedMonth, 1);
			// This is the column of day 1: a month starting on weekday 3 with firstDayOfWeek 1
			// gives column 2, and a negative result wraps by +7 below.
			int firstDayIndex = (int)monthFirstDay.DayOfWeek - this.firstDayOfWeek;
			int[] days = new int[]{31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31};
			int monthTotalDays = days[displayedMonth - 1];
			if(displayedMonth == 2) {
				// Leap rule: divisible by 4 and not by 100, unless also by 400; 2000 gets 29 days
				// and 1900 keeps 28 from the table.
				if(displayedYear % 4 == 0 ) { 
					if(displayedYear % 100 > 0 || displayedYear % 400 == 0) {
						monthTotalDays = 29;
					}
				} else {
					monthTotalDays = 28;
				}
			}
			if(firstDayIndex < 0) {
				firstDayIndex = firstDayIndex + 7;
			}

			// This is the first previous-month day shown. For March in a non-leap year with
			// firstDayIndex 3, it is 28 - 3 + 1 = 26, so the cells show 26, 27 and 28.
			int preMonthStart = 0;
			if(showExtralDay) {
				if(displayedMonth == 3) {
					if(displayedYear % 4 == 0 && (displayedYear % 100 > 0 || displayedYear % 400 == 0)) {
						preMonthStart = 29;
					} else {
						preMonthStart = 28;
					}
				} else {
					// (month + 10) % 12 is the previous month's table index: month 1 gives 11
					// (December) and month 5 gives 3 (April).
					preMonthStart = days[(displayedMonth + 12 - 2)%12];
				}
				preMonthStart = preMonthStart - firstDayIndex + 1;
			}
						
			int i;
			// process pre month's part
			IDateItemRenderer item;
			// The leading cells are either gray previous-month days or hidden.
			for(i = 0; i < firstDayIndex; i++) {
				item = dateTexts[i];
				if(showExtralDay) { 
					(item as MonoBehaviour).gameObject.SetActive(true);
					item.gray = true;
					item.enable = true;
					item.selected = false;
					item.today = false;
					item.date = preMonthStart++; 
				} else {
					(item as MonoBehaviour).gameObject.SetActive(false);
				}
			}

			// process current month.
			int index = firstDayIndex;
			// All current-month cells are reset here; setDateProperty then sets only the flags
			// that apply.
			for(i = 1; i <= monthTotalDays; i++) {
				item = dateTexts[index];
				(item as MonoBehaviour).gameObject.SetActive(true);
				item.date = i;
				item.enable = true;
				item.gray = false;
				item.selected = false;
				item.today = false;
				index ++;
			}
			
			// process next month's dates
			preMonthStart = 1;
			// The trailing cells number the next month from 1 up to cell 41.
			for(i = index; i < FIELD_NUM; i++) {
				item = dateTexts[i];
				if(showExtralDay) { 
					(item as MonoBehaviour).gameObject.SetActive(true);
					item.gray = true;
					item.enable = true;
					item.selected = false;
					item.today = false;
					item.date = preMonthStart++; 
				} else {
					(item as MonoBehaviour).gameObject.SetActive(false);
				}
			}
			
			// The year and month numbers fill TEXT_DISPLAY.
			text_display.text = string.Format(TEXT_DISPLAY, displayedYear, displayedMonth);
			
			setDateProperty(monthFirstDay, firstDayIndex, monthTotalDays);
		}
		private const string TEXT_DISPLAY = "{0}年{1}月";
		
		/// <summary>
		/// Runs after setDateText has reset every cell, so it only turns flags on: today, selected
		/// and disabled.
		/// </summary>
		private void setDateProperty(DateTime monthFirstDate, int firstIndex, int monthTotalDates) {
			IDateItemRenderer item = null;
			int i, start, end;
			long oneday, monthFirstTicks, monthLastTicks;

			// show today.
			if(showToday) {
				DateTime date = DateTime.Now;
				if(date.Year == monthFirstDate.Year && date.Month == monthFirstDate.Month) {
					// Today is marked only while the displayed month is the current one.
					dateTexts[firstIndex + date.Day - 1].today = true;
				}
			}
			
			// set selectedDates
			foreach(DateTime date in selectedDates) {
				// Selected dates in other months leave this grid untouched.
				if(date.Year == displayedYear && date.Month == displayedMonth) {
					dateTexts[firstIndex + date.Day - 1].selected = true;
				}
			}
			
			// disableDays
			foreach(int date in disabledDays) {
				// Each weekday maps to a column, and every 7th cell down that column is disabled,
				// but only if the cell is active; hidden extra-month cells are skipped while
				// visible gray ones are disabled.
				i = date - firstDayOfWeek;
				if(i < 0) {
					i += 7;;
				}
				for(; i < FIELD_NUM; i += 7) {
					item = dateTexts[i];
					if((item as MonoBehaviour).gameObject.activeSelf) {
						item.enable = false;
					}
				}
			}
			
			if(disabledRanges.Length == 0) { return; }
			
			oneday = new DateTime(2014, 8, 5).Ticks - new DateTime(2014, 8, 4).Ticks;
			monthFirstTicks = monthFirstDate.Ticks;
			// This is an exclusive end: midnight of the first day of the next month.
			monthLastTicks = monthFirstTicks + monthTotalDates * oneday;
			var disabledDates = new List<int>();
			//disabledRanges
			foreach(DateRange range in disabledRanges) {
				// A single date is disabled only when it falls inside the displayed month.
				if(range.date != DateTime.MinValue) {
					DateTime date2 = range.date;
					if(date2.Ticks >= monthFirstTicks && date2.Ticks < monthLastTicks) {
						disabledDates.Add(date2.Day);
					}
				}
				DateTime rangeStart = range.rangeStart;
				DateTime rangeEnd = range.rangeEnd;
				if(rangeStart == DateTime.MinValue && rangeEnd == DateTime.MinValue) {
					continue;
				}
				long dateStart = monthFirstTicks;
				// A range with an open start disables days 1 through rangeEnd's day, or the whole
				// month when the end lies beyond it.
				if(rangeStart == DateTime.MinValue) {
					if(rangeEnd.Ticks >= monthFirstTicks) {
						if(rangeEnd.Ticks < monthLastTicks) {
							end = rangeEnd.Day;
						} else {
							end = monthTotalDates;
						}
						while(end > 0) {
							disabledDates.Add(end);
							end--;
						}
					}
				} else if(rangeEnd == DateTime.MinValue) {
					if(rangeStart.Ticks < monthLastTicks) {
						if(rangeStart.Ticks < monthFirstTicks) {
							start = 1;
						} else {
							start = rangeStart.Day;
						}
						while(start <= monthTotalDates) {
							disabledDates.Add(start);
							start++;
						}
					}
				} else {
					// Reversed ends are swapped, so the order of the two ends does not matter.
					if(rangeStart.Ticks > rangeEnd.Ticks) {
						DateTime temp = rangeStart;
						rangeStart = rangeEnd;
						rangeEnd = temp;
					}
					if(rangeStart.Ticks > monthLastTicks || rangeEnd.Ticks < monthFirstTicks) {
						continue;
					}
					if(rangeStart.Ticks < monthFirstTicks) {
						start = 1;
						dateStart = monthFirstTicks;
					} else {
						start = rangeStart.Day;
						dateStart = rangeStart.Ticks;
					}
					// The end is midnight after rangeEnd's day, capped at the month end, so that
					// day counts in full whatever its time. From day 10 at 00:00 to day 12 at
					// 15:00, the loop adds days 10, 11 and 12.
					long rangeLastTicks = Math.Min(monthLastTicks, new DateTime(rangeEnd.Year, rangeEnd.Month, rangeEnd.Day).Ticks + oneday);
					while(dateStart < rangeLastTicks) {
						disabledDates.Add(start);
						start++;
						dateStart += oneday;
					}
				}
			}
			if(disabledDates.Count == 0) { return; }
			// Days added by several ranges are simply disabled more than once.
			foreach(int date in disabledDates) {
				item = dateTexts[firstIndex + date - 1];
				item.enable = false;
			}
		}
	
		/// <summary>
		/// Every setter goes through here rather than calling validate directly.
		/// </summary>
		private void invalidate() {
			TimerUtils.getInstance().setDelayCall(validate);
		}

		private void validate() {
			// Until Awake has built the grid, changes are only stored; Awake calls invalidate
			// again afterwards.
			if(!inited) {
				return;
			}
			if(dayTextDirty) {
				dayTextDirty = false;
				setDayText();
			}
			setDateText();
		}
		#endregion
		#region Controls
		private Button btn_prev_month;
		private Button btn_next_month;
		private Button btn_prev_year;
		private Button btn_next_year;
		private Text text_display;

		private Text text_day1;
		#endregion
	}
}
