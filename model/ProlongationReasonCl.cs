using Briraria.Platform.Storage;
using System.ComponentModel.DataAnnotations;

namespace Briraria.Delo.Platform.Storage.Model;

public interface IProlongationReasonCl : IKeyedEntity
{
}

internal class ProlongationReasonCl : KeyedEntity, IProlongationReasonCl
{
}
