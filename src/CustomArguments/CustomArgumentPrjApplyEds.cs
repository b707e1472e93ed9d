using Briraria.Platform.Storage.Exceptions;
using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// При наложении ЭП устанавливаем должностное лицо
    /// </summary>
    public class CustomArgumentPrjApplyEds
    {
        /// <summary>
        /// Ключи: должность + фио + дело направлять [+ ...имя & значение доп. параметров в формате имя=значение со значениями:
        /// ... PRJLAUNCH.EDSVERIFIED_2 ... - подписано юр.ЭП
        /// ... PRJLAUNCH.USESTIMEMARK_1 ... - возможность использовать для проставления отметки времени
        /// ... PRJLAUNCH.EMPSIGN_isnEmployee ... - код сотрудника юр.ЭП
        /// ...]
        /// </summary>
        public string[] dueList { get; set; }
    }
}
