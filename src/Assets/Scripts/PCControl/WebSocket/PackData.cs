/// <summary>
/// Holds one message as an integer command number and an untyped payload object.
/// </summary>
public class PackData
{
    public object data;
    public int cmd;
}
