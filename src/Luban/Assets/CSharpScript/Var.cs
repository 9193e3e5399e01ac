/// <summary>
/// 节点变量标记
/// </summary>
public class Var
{
}
