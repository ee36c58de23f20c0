namespace Reptile
{
    /// <summary>
    /// Marks an object whose static meshes are combined.
    /// </summary>
    public interface IStaticMeshCombineTarget
    {
    }
}
