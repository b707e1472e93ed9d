using Briraria.Delo.Abstractions.ExtProt;

namespace Briraria.Delo.Platform.Storage.Services.Overrides
{
    /// <summary>
    /// Расширения срабатывания протоколирования для делопроизводства.
    /// </summary>
    internal class ExtProtOverrideDelo : IExtProtOverride
    {
        /// <inheritdoc/>
        public bool IsActive(bool isActive, ExtProtInfo info)
        {
            // Returns the incoming flag unchanged, so the records-office build adds no extra
            // condition on protocol activation.
            return isActive;
        }
    }
}
