/*
 * Shows a long list with a small pool of IItemRenderer objects. Awake takes two template renderers
 * from Content, measures their spacing and clones enough to fill the viewport plus one. setData
 * stores the items, and updateData sizes Content to fit them. scrollbarChangeHandler then reads
 * Content's position, finds the first visible data index and moves each pooled renderer into the
 * slot of data item firstIndex plus its own index, rebinding data only when that first index
 * changes. scrollToIndex moves Content and the scrollbar to an item, and the request is held in
 * waitintScrollIndex until the first layout has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace component
{
    public class ScrollListView : MonoBehaviour
    {
        /// <summary>
        /// Templates for the pool; if either is unset, Awake takes the first two IItemRenderer
        /// children of Content.
        /// </summary>
        public RectTransform renderItem1;
        public RectTransform renderItem2;
        private RectTransform container;
        /// <summary>
        /// The pool, where renderer i shows data item lastFirstIndex + i.
        /// </summary>
        private List<IItemRenderer> renderItems = new List<IItemRenderer>();
        private List<object> dataProvider = new List<object>();
        private float viewportSize;
        private float contentSize;
        /// <summary>
        /// Distance between neighbouring items along the scroll axis, taken from the two templates.
        /// </summary>
        private float itemSize;
        private Vector3 firstPosition;
        private Vector3 positionOffset;
        /// <summary>
        /// -1 means no layout has run since the data was set, which forces the next pass to rebind
        /// every renderer.
        /// </summary>
        private int lastFirstIndex = -1;
        /// <summary>
        /// Pending target for scrollToIndex, or -1 for none.
        /// </summary>
        private int waitintScrollIndex = -1;
        private Scrollbar scrollbar;
        /// <summary>
        /// How much one item's extent exceeds the spacing, added once to the content size.
        /// </summary>
        private float itemOffset;
        /// <summary>
        /// Gap from Content's origin to the first item's leading edge.
        /// </summary>
        private float padding;
        private bool inited;
        private RectTransform.Axis direction;

        void Awake()
        {
            RectTransform viewport = transform.Find("Viewport") as RectTransform;
            container = viewport.transform.Find("Content") as RectTransform;
            // Includes inactive children so a hidden scrollbar is still found.
            scrollbar = GetComponentInChildren<Scrollbar>(true);
            scrollbar.onValueChanged.AddListener(scrollbarChangeHandler);
            // Horizontal scrollbars make a horizontal list, and every other direction scrolls
            // vertically.
            if (scrollbar.direction == Scrollbar.Direction.LeftToRight || scrollbar.direction == Scrollbar.Direction.RightToLeft)
            {
                direction = RectTransform.Axis.Horizontal;
            }
            else
            {
                direction = RectTransform.Axis.Vertical;
            }
            if (renderItem1 == null || renderItem2 == null)
            {
                int index = 0;
                IItemRenderer[] renderers = container.GetComponentsInChildren<IItemRenderer>(true);
                foreach (IItemRenderer renderer in renderers)
                {
                    if (index == 0)
                    {
                        renderItem1 = (renderer as MonoBehaviour).transform as RectTransform;
                    }
                    else if (index == 1)
                    {
                        renderItem2 = (renderer as MonoBehaviour).transform as RectTransform;
                        break;
                    }
                    ++index;
                }
            }
            if (renderItem1 == null || renderItem2 == null)
            {
                throw new Exception("Content中必须要有两个IItemRenderer子项");
            }
            inited = true;
            firstPosition = renderItem1.localPosition;
            positionOffset = renderItem2.localPosition - firstPosition;
            if (direction == RectTransform.Axis.Vertical)
            {
                viewportSize = (transform as RectTransform).rect.height;
                itemSize = Mathf.Abs(positionOffset.y);
                itemOffset = renderItem1.rect.height - itemSize;
                // Distance from Content's top to the first item's top edge: pivot 0.5, height 100
                // and local y -60 give -50 + 60 = 10.
                padding = -renderItem1.pivot.y * renderItem1.rect.height - renderItem1.localPosition.y;
                positionOffset.x = 0;
            }
            else
            {
                viewportSize = (transform as RectTransform).rect.width;
                itemSize = Mathf.Abs(positionOffset.x);
                itemOffset = renderItem1.rect.width - itemSize;
                // The first item's left edge in Content space.
                padding = renderItem1.localPosition.x - renderItem1.pivot.x * renderItem1.rect.width;
                positionOffset.y = 0;
            }
            // One more renderer than fits, so a partly scrolled view still has both edge items
            // covered; a 500 viewport with 120 spacing gives ceil(4.17) + 1 = 6 renderers.
            int visibleNum = (int)Mathf.Ceil(viewportSize / itemSize) + 1;
            // The templates join the pool hidden, and updateData shows the ones that have data.
            renderItem1.gameObject.SetActive(false);
            renderItem2.gameObject.SetActive(false);
            renderItems.Add(renderItem1.GetComponent<IItemRenderer>());
            renderItems.Add(renderItem2.GetComponent<IItemRenderer>());
            while (renderItems.Count < visibleNum)
            {
                // Clones copy renderItem1 and take the next slot after the existing renderers.
                var item = Instantiate(renderItem1);
                item.SetParent(container, false);
                item.localPosition = firstPosition + positionOffset * renderItems.Count;
                IItemRenderer renderer = item.GetComponent<IItemRenderer>();
                renderItems.Add(renderer);
            }
            // Applies data that setData stored before Awake ran.
            if (dataProvider != null)
            {
                updateData();
            }
        }

        void Start()
        {

        }

        /// <summary>
        /// 设置显示数据
        /// </summary>
        /// <param name="dataProvider"></param>
        public void setData<T>(List<T> dataProvider)
        {
            if (dataProvider == null)
            {
                this.dataProvider = new List<object>();
            }
            else if (typeof(T) == typeof(object))
            {
                // A List<object> is kept by reference rather than converted.
                this.dataProvider = dataProvider as List<object>;
            }
            else
            {
                this.dataProvider = ObjectUtils.transferToObjects(dataProvider);
            }
            // Forces a full rebind and drops any pending scroll, since indexes from the old list
            // no longer apply.
            lastFirstIndex = -1;
            waitintScrollIndex = -1;
            // Before Awake the data is only stored.
            if (!inited)
            {
                return;
            }
            //设置是，如果Content已经往上滚动了，则要减去滚动值，否则显示会空白一部分
            if (direction == RectTransform.Axis.Vertical)
            {
                // If Content is scrolled further than the new list allows, it jumps back to the
                // top; 3 items of 100 with no offset or padding give 300, so with a 500 viewport
                // any positive y resets.
                float tempSize = itemSize * (this.dataProvider.Count) + itemOffset + padding;
                if (container.localPosition.y > 0 && container.localPosition.y > tempSize - viewportSize)
                {
                    scrollbar.value = 0;
                    container.localPosition = Vector3.zero;
                }
            }
            else
            {
                // Horizontal lists always return to the start.
                scrollbar.value = 0;
                container.localPosition = Vector3.zero;
            }
            updateData();
        }

        private void updateData()
        {
            // For example, 20 items of 100 with itemOffset 0 and padding 10 give 2010.
            contentSize = itemSize * dataProvider.Count + itemOffset + padding;
            container.SetSizeWithCurrentAnchors(direction, Mathf.Max(0, contentSize));
            int index = 0;
            int len = renderItems.Count;
            while (index < dataProvider.Count)
            {
                if (index >= len)
                {
                    break;
                }
                IItemRenderer renderer = renderItems[index];
                renderer.updateData(dataProvider[index]);
                (renderer as MonoBehaviour).gameObject.SetActive(true);
                ++index;
            }
            while (index < len)
            {
                (renderItems[index] as MonoBehaviour).gameObject.SetActive(false);
                ++index;
            }
            // Positions the pool for the current scroll, and since lastFirstIndex is -1 after
            // setData, this also rebinds every renderer.
            scrollbarChangeHandler(scrollbar.value);
            if (waitintScrollIndex > -1)
            {
                scrollToIndex(waitintScrollIndex);
            }
        }

        /// <summary>
        /// The value argument is ignored, and layout is computed from Content's local position, so
        /// direct calls with any value work.
        /// </summary>
        private void scrollbarChangeHandler(float value)
        {
            float offsetValue;
            int firstIndex;
            if (direction == RectTransform.Axis.Vertical)
            {
                // Vertical Content moves up as the list scrolls, so y is the scrolled distance,
                // clamped to 0 and, when the list is longer than the viewport, to the last scroll
                // position.
                float localPosY = container.localPosition.y;
                if (localPosY < 0)
                {
                    localPosY = 0;
                }
                else if (contentSize > viewportSize && container.localPosition.y > contentSize - viewportSize)
                {
                    localPosY = contentSize - viewportSize;
                }
                offsetValue = localPosY - padding;
                // With itemSize 100, padding 10 and y 250, offsetValue is 240 and firstIndex is 2.
                firstIndex = Mathf.Max((int)(offsetValue / itemSize), 0);
                if (container.localPosition.y < 0)
                {
                    firstIndex = 0;
                }
            }
            else
            {
                // Horizontal Content moves left, so offsetValue is negative when scrolled: x -250
                // and padding 10 give -240, whose absolute quotient is 2.
                offsetValue = container.localPosition.x + padding;
                firstIndex = Mathf.Abs((int)(offsetValue / itemSize));
                if (container.localPosition.x > 0)
                {
                    firstIndex = 0;
                }
            }
            bool refresh = false;
            // Rebinding happens only when the first index changes; smaller scrolls just move the
            // renderers.
            if (lastFirstIndex != firstIndex)
            {
                lastFirstIndex = firstIndex;
                refresh = true;
            }
            int index = 0;
            int dispNum = 0;
            int renderNum = renderItems.Count;
            int dataLen = dataProvider.Count;
            while (index < renderNum)
            {
                MonoBehaviour item = renderItems[index] as MonoBehaviour;
                RectTransform renderTransform = item.transform as RectTransform;

                dispNum = index + firstIndex;
                // Renderers with no data item behind them are hidden.
                if (dispNum >= dataLen)
                {
                    if (renderTransform.gameObject.activeSelf)
                    {
                        renderTransform.gameObject.SetActive(false);
                    }
                }
                else
                {
                    if (!renderTransform.gameObject.activeSelf)
                    {
                        renderTransform.gameObject.SetActive(true);
                    }
                    if (refresh)
                    {
                        renderItems[index].updateData(dataProvider[dispNum]);
                    }

                    if (direction == RectTransform.Axis.Vertical)
                    {
                        // -offsetValue + offsetValue % itemSize equals -firstIndex * itemSize (240
                        // gives -200), so when positionOffset.y is -itemSize, renderer i lands in
                        // data item firstIndex + i's slot.
                        renderTransform.localPosition = new Vector3(firstPosition.x, firstPosition.y + positionOffset.y * index - offsetValue + offsetValue % itemSize);
                    }
                    else
                    {
                        // The horizontal case mirrors this: offsetValue -240 gives 240 - 40 = 200
                        // = firstIndex * itemSize, which shifts renderer i to data item firstIndex
                        // + i's slot.
                        renderTransform.localPosition = new Vector3(firstPosition.x + positionOffset.x * index - offsetValue + offsetValue % itemSize, firstPosition.y);
                    }
                }
                ++index;
            }
            // Retries a pending scroll now that a layout has run.
            if (waitintScrollIndex > -1)
            {
                scrollToIndex(waitintScrollIndex);
            }
        }

        /// <summary>
        /// 滚动到具体的index
        /// </summary>
        /// <param name="index"></param>
        public void scrollToIndex(int index)
        {
            // Stored first, so a call made before Awake or before the first layout is replayed
            // from updateData or scrollbarChangeHandler.
            waitintScrollIndex = index;
            if (!inited || lastFirstIndex == -1)
            {
                return;
            }
            waitintScrollIndex = -1;
            // A list that fits inside the viewport is not scrolled.
            if (contentSize <= viewportSize)
            {
                return;
            }
            float value;
            // The target is the item's leading edge, clamped to the furthest scroll: itemSize 100,
            // padding 10, content 2010 and viewport 500 put index 3 at 310.
            float targetValue = index * itemSize + padding;
            if (targetValue > contentSize - viewportSize)
            {
                targetValue = contentSize - viewportSize;
            }
            if (direction == RectTransform.Axis.Vertical)
            {
                // The vertical value is inverted, so it is 1 at the start; 310 over 1510 gives
                // about 0.795.
                value = 1 - targetValue / (contentSize - viewportSize);
                container.localPosition = new Vector3(container.localPosition.x, targetValue);
            }
            else
            {
                value = targetValue / (contentSize - viewportSize);
                // Horizontal Content moves left by the target, and the value grows from 0 at the
                // start.
                container.localPosition = new Vector3(-targetValue, container.localPosition.y);
            }
            scrollbar.value = value;
            // Lays out the pool at the new position directly.
            scrollbarChangeHandler(value);
        }
    }
}
