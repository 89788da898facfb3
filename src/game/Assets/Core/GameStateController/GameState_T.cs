/*
 * Exposes the state's container as type T, or null when it is another type.
 */
namespace Core
{
    public class GameState<T> : BaseGameState
        where T : BaseGameStateContainer
    {
        public new T Container
        {
            get { return container as T; }
        }
    }
}
