namespace Briraria.Delo.Platform.Storage.Helpers.Rights.Arguments
{
    /// <summary>
    /// Narrows the departments of a right to one department, by its id (IsnNode).
    /// </summary>
    public class DepartmentFilter
    {
        public long? Id { get; private init; }

        public static DepartmentFilter ById(long? id) => new() { Id = id };
    }
}
