using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.CustomArguments
{
    /// <summary>
    /// The key argument of a project draft's save: the draft it is about (IsnPrj), the kind of
    /// change (None until the logic works it out), and whether the draft is a new project.
    /// </summary>
    public class PrjRcPkCustomArg
    {
        public long? IsnPrj { get; set; }

        public PrjRcBusinessVersion BusinessVersion { get; set; }

        public bool? IsNewProject { get; set; }
    }
}
