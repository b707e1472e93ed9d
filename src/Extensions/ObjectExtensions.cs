using System;

namespace Briraria.Delo.Platform.Storage.Extensions
{
    /// <summary>
    /// Представляет методы-расширения для объектов.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Возвращает главный интерфейс родительского контекста для переданного типа.
        /// </summary>
        /// <remarks>
        /// Этот метод нужно использовать исключительно для типов, являющихся дочерними контекстами.
        /// </remarks>
        /// <returns>
        /// Тип главного интерфейса родительского контекста.
        /// </returns>
        public static Type GetDataContextMainInterface(this Type type)
        {
            // Looks for an interface named "I" plus the type's simple name, e.g. DataContext ->
            // IDataContext. Returns null when the type does not implement one.
            return type.GetInterface("I" + type.Name);
        }

        /// <summary>
        /// Возвращает главный интерфейс родительского контекста для переданного объекта.
        /// </summary>
        /// <returns>
        /// Тип главного интерфейса родительского контекста.
        /// </returns>
        public static Type GetDataContextMainInterface(this object obj)
        {
            // Uses the runtime type of the object, not the declared type, so a null object throws.
            return GetDataContextMainInterface(obj.GetType());
        }
    }
}
