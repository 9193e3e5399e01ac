/*
 * Abstract base that fetches objects of type T through LocalDataUtil, keyed by T's full type name,
 * which the constructor captures once.
 */
using System.Collections.Generic;

public abstract class LocalDataFilter<T> where T : new() {
    protected string TClassName;
    public LocalDataFilter() {
        this.TClassName = typeof(T).FullName;
    }

    public List<T> GetAll() {
        return LocalDataUtil.GetLocalDataListByClass<T>(this.TClassName);
    }

    /// <summary>
    /// TId is inferred from the argument on each call, and the id is passed along with the stored
    /// type name.
    /// </summary>
    public T Get<TId>(TId id) {
        return LocalDataUtil.GetLocalDataById<T, TId>(id, this.TClassName);
    }
}
