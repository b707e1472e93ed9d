using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    /// <summary>
    /// Members of a department entry that are read from its columns.
    /// </summary>
    public static class DepartmentExtensions
    {
        extension(IDepartment department)
        {
            /// <summary>
            /// The department's id: its node number (IsnNode).
            /// </summary>
            public long? Id => department.IsnNode;
        }
    }
}
