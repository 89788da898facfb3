namespace Core.JSON
{
    /// <summary>An object filled by JSONSerializer.Deserialize that is told when its fields have been set.</summary>
    public interface IJSONDeserializable
    {
        void OnPostDeserialize();
    }
}
