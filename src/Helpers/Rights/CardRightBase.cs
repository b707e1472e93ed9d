namespace Briraria.Delo.Platform.Storage.Helpers.Rights
{
    /// <summary>
    /// Registry for card rights; its numbers are separate from the absolute-right numbers.
    /// </summary>
    public abstract class CardRightBase : RightBase<CardRightBase>
    {
        public static CardRightBase GetInstance(int right)
        {
            // Returns null for an unregistered number.
            return GetInstance(typeof(CardRightBase), right);
        }

        /// <summary>
        /// Создаёт новый экземпляр объекта <see cref="CardRightBase"/>.
        /// </summary>
        /// <param name="right">Значение права.</param>
        /// <param name="isOverride">Если <c>true</c>, возможно переопределение имеющегося значения.</param>
        /// <param name="isExclude">Если <c>true</c>, значение должно быть перекрыто.</param>
        protected CardRightBase(int right, bool isOverride = false, bool isExclude = false) : base(right, isOverride, isExclude)
        {
        }
    }
}
