using System;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Platform.Storage.Services.Logic;

/// <summary>
/// Extra handler run around the main save logic; ApplyFirst picks the before or after group, and
/// ApplyReverseFirst picks which reverse list it joins.
/// </summary>
public abstract class MutationLogicAspectBase
{
    /// <summary>
    /// Признак необходимости выполнения обратных действий.
    /// </summary>
    public abstract bool ApplyReverse { get; }
    public virtual bool ApplyFirst => false;
    public virtual bool ApplyReverseFirst => false;

    /// <summary>
    /// Прямое действие после «сверху вниз». Если реализовано, то ApplyReverse = true.
    /// </summary>
    public virtual Task ApplyLogicAsync(EntityEntry entityEntry, MutationContext context)
    {
        return Task.CompletedTask;
    }
    /// <summary>
    /// Обратное действие выполняемое в прямом порядке, которое должно быть реализовано, если ApplyReverse = true.
    /// </summary>
    public virtual Task ApplyLogicAfterStraightAsync(MutationContext context)
    {
        // Reverse steps are only valid for aspects that declare ApplyReverse; calling one
        // otherwise throws.
        if (!ApplyReverse)
        {
            throw new NotImplementedException();
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Обратное действие выполняемое в обратном порядке, которое должно быть реализовано, если ApplyReverse = true.
    /// </summary>
    public virtual Task ApplyLogicReverseAsync(MutationContext context)
    {
        if (!ApplyReverse)
        {
            throw new NotImplementedException();
        }
        return Task.CompletedTask;
    }
}
