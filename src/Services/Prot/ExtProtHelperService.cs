// PLACEHOLDER on the wip branch only: the ExtProt work replaces this file with the real class.
namespace Briraria.Delo.Platform.Storage.Services.Prot;
public class ExtProtHelperService
{
    public void Delete(long a, long? b, long? c, long? d, string e, string f, string g) { }
    public void FailDelete(long a, long? b, long? c, long? d, string e, string f, string g) { }
    public void Update(long a, long? b, long? c, long? d, string e, string f, string g) { }
    public void FailUpdate(long a, long? b, long? c, long? d, string e, string f, string g) { }
    public void Flush() { }
}
