using System.Data;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// Параметры для выполнения процедуры.
    /// </summary>
    public class ProcedureDbParameter
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ProcedureDbParameter(string parameterName, DbType dbType, object value, int size = 0, ParameterDirection direction = ParameterDirection.Input)
        {
            // Only stores the values; nothing is checked here, so a null name or value is passed
            // on to the procedure call unchanged.
            ParameterName = parameterName;
            Value = value;
            DbType = dbType;
            // Defaults to Input, so output or return parameters must be requested explicitly.
            Direction = direction;
            // Zero is the default when the caller gives no size, for types that need no length.
            Size = size;
        }


        /// <summary>
        /// Направление параметра (необязательное)
        /// по умолчанию - Input
        /// </summary>
        public ParameterDirection Direction { get; set; }

        /// <summary>
        /// Тип данных ДБ
        /// </summary>
        public DbType DbType { get; set; }

        /// <summary>
        /// Имя параметра процедуры
        /// </summary>
        public string ParameterName { get; set; }

        /// <summary>
        /// Значение параметра процедуры
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Размер (если требуется)
        /// </summary>
        public int Size { get; set; }
    }
}
