namespace component
{
	/// <summary>
	/// 列表项渲染器接口
	/// </summary>
	public interface IItemRenderer
	{
		/// <summary>
		/// 更新渲染器数据
		/// </summary>
		/// <param name="t">为渲染器提供的数据内容</param>
		void updateData<T>(T t);
	}
}
