/*
 * Three fill modes with implicit values: InsertOnly 0, UpdateOnly 1, InsertAndUpdate 2.
 */
namespace Briraria.Delo.Platform.Storage.Constants
{
    public enum ProtocolFieldsGenerationFillMode
    {
        InsertOnly,
        UpdateOnly,
        InsertAndUpdate
    }
}
