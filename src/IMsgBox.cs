/*
 * Contract for showing plain messages or API exceptions, and for resetting.
 */
namespace SolneRo
{
    public interface IMsgBox
    {
        bool Show(string msg);

        bool Show(System.Exception msg, string api);

        /// <summary>
        /// 重置消息弹窗，
        /// </summary>
        void Reset();

    }
}
