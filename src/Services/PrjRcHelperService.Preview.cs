using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services
{
    public partial class PrjRcHelperService
    {
        /// <summary>
        /// Gives a new file of a project the type of the file type classifier (the main file's
        /// type for the main-file template); without one the file has no type.
        /// </summary>
        public static void SetRefFileAttributesByFileTypeCl(IRefFile refFile, IFileTypeCl fileTypeCl)
        {
            refFile.IsnFileType = fileTypeCl?.IsnLclassif;
        }
    }
}
