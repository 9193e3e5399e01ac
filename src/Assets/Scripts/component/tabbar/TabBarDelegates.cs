namespace component
{
	/// <summary>
	/// 当值发生改变时
	/// </summary>
	/// <param name="newIndex">值发生改变后对应的索引</param>
	/// <param name="oldIndex">值发生改变前对应的索引</param>
	public delegate void OnSelectedChanged(int newIndex, int oldIndex);

	/// <summary>
	/// 子项被点击
	/// </summary>
	/// <param name="index">子项对应的索引</param>
	/// <param name="relateobject">子项关联的对象</param>
	public delegate void OnItemClickHandler(int index, object relateobject);
}
