/// <summary>
/// An empty class that declares no fields, methods or base type.
/// </summary>
public class LocalDataKeyValue
{
}
