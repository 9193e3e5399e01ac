/*
 * Shows a list option's data as a string on the first child Text component, or an empty string
 * when the data is null. updateData stores the option, and if it arrives before Awake has found
 * the Text, Awake applies the stored option instead.
 */
using UnityEngine;
using UnityEngine.UI;

namespace component
{
    public class MenuListItemRenderer : MonoBehaviour,IItemRenderer
    {
        private Text text_content;
        private MenuListOption option; 
        void Awake()
        {
            text_content = GetComponentInChildren<Text>();
            if (option != null)
            {
                if(option.data != null)
                {
                    text_content.text = option.data.ToString();
                }
                else
                {
                    text_content.text = "";
                }
            }
        }

        public void updateData<T>(T t)
        {
            option = t as MenuListOption;
            if(text_content == null)
            {
                // The option is already kept, so Awake can still display it once the Text has been
                // found.
                return;
            }
            if(option.data != null)
            {
                text_content.text = option.data.ToString();
            }
            else
            {
                text_content.text = "";
            }
        }
    }
}
