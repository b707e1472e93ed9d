// Stand-in for the host platform's BusinessLogicException (Briraria.Platform.Storage.Exceptions):
// an error of the business rules that reaches the API caller with its message and code.
namespace Briraria.Platform.Storage.Exceptions;

public class BusinessLogicException : Exception
{
    public BusinessLogicException(string message) : base(message) { }

    public BusinessLogicException(string message, Exception innerException) : base(message, innerException) { }
}

/// <summary>
/// A change asked for by no known user.
/// </summary>
public class UnauthenticatedException(string message) : BusinessLogicException(message)
{
}
