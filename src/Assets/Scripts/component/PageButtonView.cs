/*
 * A pager control that keeps a zero-based currentPage within 0 to totalPage - 1. Awake finds the
 * child buttons and the label by object name, wires the click handlers and marks itself ready.
 * From then on, updatePage rewrites the label and enables or disables the buttons. Clicks move the
 * page, wrapping when loop is on, refresh the view and raise onPageChange. setPage clamps its
 * values and refreshes the view but raises no event. Before Awake, the setters only store values
 * and updatePage does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace component
{
    public class PageButtonView : MonoBehaviour
    {
        public delegate void OnPageChange(int currentPage);
        public OnPageChange onPageChange;

        /// <summary>
        /// 上一页按钮
        /// </summary>
        private Button btn_prev;

        /// <summary>
        /// 下一页按钮
        /// </summary>
        private Button btn_next;

        /// <summary>
        /// 第一页按钮
        /// </summary>
        private Button btn_first;

        /// <summary>
        /// 最后一页按钮
        /// </summary>
        private Button btn_last;


        /// <summary>    
        /// 显示文本
        /// </summary>
        private Text text_page;

        /// <summary>
        /// 文本,{0}:当前页，{1}:总页数
        /// </summary>
        private string _text = "{0}/{1}";
        /// <summary>
        /// After setPage this is at least 1, so totalPage - 1 is always a valid last index.
        /// </summary>
        private int totalPage = 1;
        /// <summary>
        /// Set only at the end of Awake, so updatePage skips its work while the button and label
        /// fields are still unassigned.
        /// </summary>
        private bool inited;

        private bool _loop;

        /// <summary>
        /// 显示文本格式
        /// </summary>
        public string text
        {
            get { return _text; }
            set
            {
                _text = value;
                updatePage();
            }
        }

        /// <summary>
        /// 是否循环滚动
        /// </summary>
        public bool loop
        {
            get { return _loop; }
            set
            {
                _loop = value;
                updatePage();
            }
        }

        /// <summary>
        /// 当前页
        /// </summary>
        public int currentPage { get; private set; }

        private void Awake()
        {
            // Passing true includes inactive children, so hidden buttons are still found and
            // wired. Names that don't match are ignored. btn_first and btn_last may be absent, but
            // btn_prev, btn_next and text_page are expected to exist.
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
            {
                switch (t.name)
                {
                    case "btn_prev":
                        btn_prev = t.GetComponent<Button>();
                        btn_prev.onClick.AddListener(prevClickHandler);
                        break;
                    case "btn_next":
                        btn_next = t.GetComponent<Button>();
                        btn_next.onClick.AddListener(nextClickHandler);
                        break;
                    case "btn_first":
                        btn_first = t.GetComponent<Button>();
                        btn_first.onClick.AddListener(firstClickHandler);
                        break;
                    case "btn_last":
                        btn_last = t.GetComponent<Button>();
                        btn_last.onClick.AddListener(lastClickHandler);
                        break;
                    case "text_page":
                        text_page = t.GetComponent<Text>();
                        break;
                }
            }
            inited = true;
            // Applies any text, loop or setPage values that were set before Awake ran.
            updatePage();
        }

        private void lastClickHandler()
        {
            // The first and last handlers raise the event even when the page is already there.
            currentPage = totalPage - 1;
            pageHandler();
        }

        private void firstClickHandler()
        {
            currentPage = 0;
            pageHandler();
        }

        private void nextClickHandler()
        {
            if (loop)
            {
                // Example: with totalPage 3 and currentPage 2, (2 + 1) % 3 = 0, which wraps to the
                // first page.
                currentPage = (currentPage + 1) % totalPage;
            }
            else
            {
                // Without loop, clicking next on the last page returns early, so no event fires.
                if (currentPage < totalPage - 1)
                {
                    currentPage++;
                }
                else
                {
                    return;
                }
            }
            pageHandler();
        }

        private void prevClickHandler()
        {
            if (loop)
            {
                // Example: with totalPage 3 and currentPage 0, the page goes to -1 and is then
                // wrapped to 2.
                currentPage--;
                if (currentPage < 0)
                {
                    currentPage = totalPage - 1;
                }
            }
            else
            {
                if (currentPage > 0)
                {
                    currentPage--;
                }
                else
                {
                    return;
                }
            }
            pageHandler();
        }

        private void pageHandler()
        {
            // The view refreshes before listeners are told, so a listener that reads the pager
            // sees the new state.
            updatePage();
            if (onPageChange != null)
            {
                onPageChange(currentPage);
            }
        }

        /// <summary>
        /// 设置当前页和总页数
        /// </summary>
        /// <param name="currentPage"></param>
        /// <param name="totalPage"></param>
        public void setPage(int currentPage, int totalPage)
        {
            // Example: setPage(5, 3) gives totalPage 3, and currentPage is clamped from 5 to 2.
            // setPage(-1, 0) gives page 0 of 1.
            this.currentPage = Mathf.Max(currentPage, 0);
            this.totalPage = Mathf.Max(totalPage, 1);
            if (this.currentPage >= this.totalPage)
            {
                this.currentPage = this.totalPage - 1;
            }
            updatePage();
        }

        private void updatePage()
        {
            if (!inited)
            {
                return;
            }
            // The label is one-based, so index 0 of 3 pages shows "1/3" with the default format.
            text_page.text = string.Format(text, currentPage + 1, totalPage);
            // Toggling Button.enabled disables the component, not its GameObject. On the first
            // page, prev stays enabled only when loop lets it wrap to the last page, and first is
            // disabled either way.
            if (currentPage == 0)
            {
                if (!loop)
                {
                    btn_prev.enabled = false;
                }
                else
                {
                    btn_prev.enabled = true;
                }
                if (btn_first != null)
                {
                    btn_first.enabled = false;
                }
            }
            else
            {
                btn_prev.enabled = true;
                if (btn_first != null)
                {
                    btn_first.enabled = true;
                }
            }
            // With a single page, both the first-page and last-page branches apply, so with loop
            // off prev and next are both disabled.
            if (currentPage == totalPage - 1)
            {
                if (!loop)
                {
                    btn_next.enabled = false;
                }
                else
                {
                    btn_next.enabled = true;
                }
                if (btn_last != null)
                {
                    btn_last.enabled = false;
                }
            }
            else
            {
                btn_next.enabled = true;
                if (btn_last != null)
                {
                    btn_last.enabled = true;
                }
            }
        }

        void Start()
        {

        }

        private void OnDestroy()
        {
            // Drops every listener when the view is destroyed.
            if (onPageChange != null)
            {
                onPageChange = null;
            }
        }
    }
}
