using Briraria.Platform.Storage;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// Для обработки связанной цепочки верхнего и нижнего уровня создания новой pdf версии (для цепочки prj_ref_file/prj_ref_link)
    /// </summary>
    public class CustomArgumentCreateRefFilePdfVersion
    {

    }
}
