using System.Reflection;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// Names of the file owner kinds (<see cref="Constants.RefFileType"/>) and their numbers.
    /// </summary>
    public class RefFileTypeMap
    {
        public IReadOnlyDictionary<string, long> Map { get; } = typeof(Constants.RefFileType)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .ToDictionary(p => p.Name, p => (long)p.GetValue(null));

        public string GetRefFileTypeName(long? refFileType)
            => Map.FirstOrDefault(p => p.Value == refFileType).Key;
    }
}
