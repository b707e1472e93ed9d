using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IExtProt : IKeyedEntity
{
}

internal class ExtProt : KeyedEntity, IExtProt
{
}
