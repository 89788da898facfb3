namespace Core
{
    /// <summary>Receiver of the events dispatched by GlobalEventDispatcher (and other event sources).</summary>
    public interface IEventHandler
    {
        void HandleEvent(string eventType, object eventData);
    }
}
