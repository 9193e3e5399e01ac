namespace component
{
    /// <summary>
    /// 菜单选项:显示的文字、附带的数据、是否可选
    /// </summary>
    public class MenuOption
    {
        public string text;
        public object data;
        public bool enabled;

        public MenuOption(string text, object data = null, bool enabled = true)
        {
            this.text = text;
            this.data = data;
            this.enabled = enabled;
        }
    }

    /// <summary>
    /// 列表菜单项(MenuListItemRenderer显示其data)
    /// </summary>
    public class MenuListOption : MenuOption
    {
        public MenuListOption(string text, object data = null, bool enabled = true) : base(text, data, enabled) { }
    }
}
