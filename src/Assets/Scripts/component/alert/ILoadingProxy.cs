using UnityEngine;

namespace common
{
    /// <summary>
    /// loading动画控制
    /// </summary>
    public interface ILoadingProxy
    {
        /// <summary>
        /// 延迟执行动画（防止过快关闭）(秒)
        /// </summary>
        float delay { get;}
        
        /// <summary>
        /// 超时执行失败动画 (秒)
        /// </summary>
        float timeout { get;}

        /// <summary>
        /// 忽略同步的http请求
        /// </summary>
        string[] ignores { get;}

        /// <summary>
        /// 关心指定的http请求
        /// </summary>
        string[] cares { get;}

        /// <summary>
        /// 显示动画
        /// </summary>
        /// <param name="cmd">http请求的cmd标识(除了socket其他请求都不传)</param>
        void show(string cmd);

        /// <summary>
        /// 显示超时动画
        /// </summary>
        /// <param name="cmd">http请求的cmd标识(除了socket其他请求都不传)</param>
        void showTimeout(string cmd);

        /// <summary>
        /// 隐藏动画
        /// </summary>
        void hide();
    }
}
