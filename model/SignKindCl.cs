using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface ISignKindCl : IKeyedEntity
{
}

internal class SignKindCl : KeyedEntity, ISignKindCl
{
}
