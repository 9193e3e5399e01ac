/*
 * Draws a number as a row of sprites. Each value in an index array picks an entry of sprites and
 * shows it on a SpriteRenderer cloned from the first child renderer. The string and int setValue
 * overloads turn their input into indexes, mapping + and - to the symbol indexes, and hand them to
 * the array overload. That overload fills renderers, hides leftover ones, sums the total width and
 * calls one alignment method. Awake must run first, because it captures the template renderer, its
 * position and half its sprite width.
 */
using System.Collections.Generic;
using UnityEngine;

namespace component
{
    public class SpriteSheet : MonoBehaviour
    {
        /// <summary>
        /// Indexes into sprites used for '+' and '-', so sprites must be long enough to hold them
        /// whenever a sign appears.
        /// </summary>
        public int PositiveSymbolIndex = 10;
        public int NegativeSymbolIndex = 11;
        private List<SpriteRenderer> list;
        private Vector3 firstPosition;

        public float gap;
        public Sprite[] sprites;
        //一共的宽度
        private float width;
        //一共显示的个数
        private int count;
        private float offsetX;

        public void init(Sprite[] sprites)
        {
            if (sprites != null)
            {
                this.sprites = sprites;
            }
        }

        public void init(string path)
        {
            sprites = ResourceUtils.getSprites(path);
        }

        void Awake()
        {
            // The first child SpriteRenderer serves both as the first digit slot and as the
            // template for every clone.
            list = new List<SpriteRenderer>() { GetComponentInChildren<SpriteRenderer>() };
            firstPosition = list[0].transform.localPosition;
            //子体与父体的中心合并后，子体的中心点相对于父体原点的偏移量
            offsetX = list[0].sprite.bounds.size.x / 2;
        }

        public void setValue(int[] indexes, AlignType alignType = AlignType.LEFT)
        {
            int index = 0;
            width = 0;
            while (index < indexes.Length)
            {
                SpriteRenderer renderer;
                // Example: with 2 renderers and 4 indexes, slots 2 and 3 get clones of list[0],
                // parented with their local transform kept because SetParent is passed false.
                if (list.Count <= index)
                {
                    renderer = Instantiate<SpriteRenderer>(list[0]);
                    renderer.transform.SetParent(transform, false);
                    list.Add(renderer);
                }
                else
                {
                    renderer = list[index];
                }
                if (!renderer.gameObject.activeSelf)
                {
                    renderer.gameObject.SetActive(true);
                }
                int currentIndex = indexes[index];
                // Each value must be a valid index into sprites.
                renderer.sprite = sprites[currentIndex];
                width += renderer.sprite.bounds.size.x;
                ++index;
            }
            // Hides the renderers left over from a longer previous value, stopping at the first
            // one that is already inactive, so active renderers are assumed to sit at the start of
            // list.
            while (index < list.Count)
            {
                SpriteRenderer renderer = list[index];
                if (!renderer.gameObject.activeSelf)
                {
                    break;
                }
                renderer.gameObject.SetActive(false);
                ++index;
            }
            // Gaps count only between sprites: three sprites 1 unit wide with gap 0.2 give a width
            // of 3.4.
            width += (indexes.Length - 1) * gap;
            count = indexes.Length;
            if (alignType == AlignType.LEFT)
            {
                leftAlign();
            }
            else if (alignType == AlignType.CENTER)
            {
                centerAlign();
            }
            else
            {
                rightAlign();
            }
        }

        public void setValue(string value, AlignType alignType = AlignType.LEFT)
        {
            int index = 0;
            int[] arr = new int[value.Length];
            while (index < value.Length)
            {
                string s = value.Substring(index, 1);
                int number;
                // TryParse leaves number at 0 when it fails, so any character other than a digit
                // or a sign maps to sprite 0. Example: "1.5" becomes 1, 0, 5.
                if (!int.TryParse(s, out number))
                {
                    if (s == "+")
                    {
                        number = PositiveSymbolIndex;
                    }
                    else if (s == "-")
                    {
                        number = NegativeSymbolIndex;
                    }
                }
                arr[index] = number;
                ++index;
            }
            setValue(arr, alignType);
        }

        public void setValue(int value, AlignType alignType = AlignType.LEFT, bool useSymbol = false)
        {
            string s = value.ToString();
            // With useSymbol, positives gain '+', negatives keep '-', and zero stays unsigned.
            // Without it, the '-' is cut off and only the magnitude is drawn, so -42 shows as 42.
            if (useSymbol)
            {
                if (value > 0)
                {
                    s = "+" + s;
                }
            }
            else
            {
                if (value < 0)
                {
                    s = s.Substring(1);
                }
            }
            setValue(s, alignType);
        }

        private void leftAlign()
        {
            SpriteRenderer renderer;
            // Left alignment starts at local x 0 rather than at firstPosition.x, and it sets z to
            // 0.
            Vector3 position = new Vector3(0, firstPosition.y, 0);
            int index = 0;
            while (index < count)
            {
                renderer = list[index];
                renderer.transform.localPosition = position;
                position.x += renderer.sprite.bounds.size.x + gap;
                ++index;
            }
        }

        private void centerAlign()
        {
            SpriteRenderer renderer;
            float x = 0;
            int index = 0;
            while (index < count)
            {
                renderer = list[index];
                // Example: width 3.4, offsetX 0.5, firstPosition.x 0, three sprites 1 wide with
                // gap 0.2 give x positions -1.2, 0 and 1.2, centred on the origin.
                renderer.transform.localPosition = new Vector3(x - width / 2 + firstPosition.x + offsetX, firstPosition.y, 0);
                x += renderer.sprite.bounds.size.x + gap;
                ++index;
            }
        }

        private void rightAlign()
        {
            SpriteRenderer renderer;
            // With the same numbers as the centre example, the sprites land at -2.9, -1.7 and
            // -0.5, so the row ends near firstPosition.x.
            Vector3 position = new Vector3(firstPosition.x + offsetX - width, firstPosition.y, 0);
            int index = 0;
            while (index < count)
            {
                renderer = list[index];
                renderer.transform.localPosition = position;
                position.x += renderer.sprite.bounds.size.x + gap;
                ++index;
            }
        }

        /// <summary>
        /// 清空显示
        /// </summary>
        public void clear()
        {
            // Returns if Awake hasn't built list yet. Otherwise it hides the active renderers from
            // the start without destroying them, so the next setValue reuses them.
            int index = 0;
            if (list == null)
            {
                return;
            }
            while (index < list.Count)
            {
                SpriteRenderer renderer = list[index];
                if (!renderer.gameObject.activeSelf)
                {
                    break;
                }
                renderer.gameObject.SetActive(false);
                ++index;
            }
        }
    }
}
