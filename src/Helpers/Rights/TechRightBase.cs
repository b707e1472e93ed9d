/*
 * Base for technical rights: a numbered right from RightBase paired with a display name supplied
 * as a delegate. Name invokes that delegate on every access, so the text is produced when it is
 * read rather than at construction.
 */
using System;

namespace Briraria.Delo.Platform.Storage.Helpers.Rights
{
    public abstract class TechRightBase : RightBase<TechRightBase>
    {
        private readonly Func<string> _name;

        public static TechRightBase GetInstance(int right)
            => GetInstance(typeof(TechRightBase), right);

        [Obsolete("Используйте конструктор с передачей name")]
        protected TechRightBase(int right, bool isOverride = false, bool isExclude = false) : base(right, isOverride, isExclude)
        {
            _name = () => string.Empty;
        }

        protected TechRightBase(int right, Func<string> name, bool isOverride = false, bool isExclude = false) : base(right, isOverride, isExclude)
        {
            _name = name;
        }

        public string Name => _name();
    }
}
