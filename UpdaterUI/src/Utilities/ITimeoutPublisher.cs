/*
 * Contract for a timeout source that keeps listeners and notifies them.
 */
namespace UpdaterUI.Utilities
{
    public interface ITimeoutPublisher
    {
        void RegisterListener<T>(T listener) where T : ITimeoutListener;
        void UnregisterListener<T>(T listener) where T : ITimeoutListener;
        void NotifyTimeout();
    }
}
