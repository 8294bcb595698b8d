/*
 * Callback a publisher invokes on timeout, passing itself as the argument.
 */
namespace UpdaterUI.Utilities
{
    public interface ITimeoutListener
    {
        void OnTimeout(ITimeoutPublisher publisher);
    }
}
