namespace component
{
    /// <summary>
    /// 对齐方式.
    /// </summary>
    public enum AlignType
    {
        LEFT,
        CENTER,
        RIGHT
    }
}
