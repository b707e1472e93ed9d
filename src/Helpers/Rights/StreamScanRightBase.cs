namespace Briraria.Delo.Platform.Storage.Helpers.Rights
{
    /// <summary>
    /// Registry for stream-scanning rights, with its own number space.
    /// </summary>
    public abstract class StreamScanRightBase : RightBase<StreamScanRightBase>
    {
        public static StreamScanRightBase GetInstance(int right)
        {
            // Returns null for an unregistered number.
            return GetInstance(typeof(StreamScanRightBase), right);
        }

        /// <summary>
        /// Создаёт новый экземпляр объекта <see cref="StreamScanRightBase"/>.
        /// </summary>
        /// <param name="right">Значение права.</param>
        /// <param name="isOverride">Если <c>true</c>, возможно переопределение имеющегося значения.</param>
        /// <param name="isExclude">Если <c>true</c>, значение должно быть перекрыто.</param>
        protected StreamScanRightBase(int right, bool isOverride = false, bool isExclude = false) : base(right, isOverride, isExclude)
        {
        }
    }
}
