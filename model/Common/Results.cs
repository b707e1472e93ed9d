namespace Briraria.Delo.Platform.Storage.Model;

/// <summary>
/// The name of a file of a record.
/// </summary>
public interface IRefFileNameResult
{
    long Isn { get; }

    string Name { get; }
}

public class RefFileNameResult : IRefFileNameResult
{
    public RefFileNameResult()
    {
    }

    public RefFileNameResult(long isn, string name)
    {
        Isn = isn;
        Name = name;
    }

    public long Isn { get; set; }

    public string Name { get; set; }
}

/// <summary>
/// How many files a storage holds.
/// </summary>
public interface IRefFileCountResult
{
    FileContentStorageType? GrStorage { get; }

    int Count { get; }
}

public class RefFileCountResult : IRefFileCountResult
{
    public FileContentStorageType? GrStorage { get; set; }

    public int Count { get; set; }
}

/// <summary>
/// An object whose protocol is asked for: its kind and key.
/// </summary>
public interface IProtViewInput
{
    long? Kind { get; }

    long IsnObj { get; }
}

/// <summary>
/// One line of the protocol of an object as a reader sees it.
/// </summary>
public interface IProtView
{
    string TableId { get; }

    string OperId { get; }

    string SuboperId { get; }

    string OperDescribe { get; }

    long? RefIsn { get; }

    DateTime? TimeStamp { get; }

    long? UserIsn { get; }

    string UserName { get; }

    string OperComment { get; }

    string Description { get; }

    string Note { get; }

    long IsnProtInfo { get; }

    long IsnChannel { get; }
}

public class ProtView : IProtView
{
    public string TableId { get; set; }

    public string OperId { get; set; }

    public string SuboperId { get; set; }

    public string OperDescribe { get; set; }

    public long? RefIsn { get; set; }

    public DateTime? TimeStamp { get; set; }

    public long? UserIsn { get; set; }

    public string UserName { get; set; }

    public string OperComment { get; set; }

    public string Description { get; set; }

    public string Note { get; set; }

    public long IsnProtInfo { get; set; }

    public long IsnChannel { get; set; }
}
