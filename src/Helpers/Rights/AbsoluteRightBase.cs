namespace Briraria.Delo.Platform.Storage.Helpers.Rights
{
    /// <summary>
    /// Registry for absolute rights; all its instances share one key space under this base type.
    /// </summary>
    public abstract class AbsoluteRightBase : RightBase<AbsoluteRightBase>
    {
        public static AbsoluteRightBase GetInstance(int right)
        {
            // Returns null when the number has not been registered, including when Init has not
            // run yet.
            return GetInstance(typeof(AbsoluteRightBase), right);
        }

        /// <summary>
        /// Создаёт новый экземпляр объекта <see cref="AbsoluteRightBase"/>.
        /// </summary>
        /// <param name="right">Значение права.</param>
        /// <param name="isOverride">Если <c>true</c>, возможно переопределение имеющегося значения.</param>
        /// <param name="isExclude">Если <c>true</c>, значение должно быть перекрыто.</param>
        protected AbsoluteRightBase(int right, bool isOverride = false, bool isExclude = false) : base(right, isOverride, isExclude)
        {
        }
    }
}
