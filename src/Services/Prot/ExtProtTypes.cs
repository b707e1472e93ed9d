/*
 * Two wrappers around an async delegate that takes the data-context helper service, a keyed entity
 * and a cancellation token. One delegate yields an entity id with an optional parent id; the other
 * yields optional from and to ids plus a verification string. Both implement the memberless marker
 * interface.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Delo.Platform.Storage.Services.Prot;

public interface IExtProtType;

public class ExtProtCommonType : IExtProtType
{
	public ExtProtCommonType(Func<DataContextHelperService, Briraria.Platform.Storage.IKeyedEntity, CancellationToken, Task<(long entityId, long? entityParId)>> func)
	{
		Func = func;
	}

	public Func<DataContextHelperService, Briraria.Platform.Storage.IKeyedEntity, CancellationToken, Task<(long entityId, long? entityParId)>> Func { get; }
}

public class ExtProtDoubleType : IExtProtType
{
	public ExtProtDoubleType(Func<DataContextHelperService, Briraria.Platform.Storage.IKeyedEntity, CancellationToken, Task<(long? entityFromId, long? entityToId, string verification)>> func)
	{
		Func = func;
	}

	/// <summary>
	/// Either id in the result may be null, unlike the common type, whose entity id is always
	/// present.
	/// </summary>
	public Func<DataContextHelperService, Briraria.Platform.Storage.IKeyedEntity, CancellationToken, Task<(long? entityFromId, long? entityToId, string verification)>> Func { get; }
}
