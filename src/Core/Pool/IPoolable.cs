namespace Core.Pool
{
    /// <summary>A component told by GameObjectPool when its object is taken from the pool and when it is given back.</summary>
    public interface IPoolable
    {
        void OnGet();

        void OnFree();
    }
}
