using System;
using System.Threading;

namespace Briraria.Delo.Platform.Storage.Services.Prot
{
    /// <summary>
    /// Обертка над семафором с вместимостью
    /// </summary>
    /// <remarks>
    /// Отложенная инициализация для блокировки на Capacity
    /// </remarks>
    class SemaphoreSlimCapacity
    {
        /// <summary>
        /// Capacity is kept alongside the semaphore because SemaphoreSlim does not expose its
        /// maximum count.
        /// </summary>
        private readonly Lazy<SemaphoreSlim> _semaphore;

        /// <summary>
        /// Вместимость
        /// </summary>
        public int Capacity { get; }

        /// <summary>
        /// Семафор
        /// </summary>
        public SemaphoreSlim Semaphore => _semaphore.Value;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="capacity">Вместимость</param>
        public SemaphoreSlimCapacity(int initilalCount, int capacity)
        {
            // The semaphore itself is built here at once; Lazy only wraps the already created
            // instance.
            _semaphore = new Lazy<SemaphoreSlim>(new SemaphoreSlim(initilalCount, capacity));
            Capacity = capacity;
        }
    }
}
