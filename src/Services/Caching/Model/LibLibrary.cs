/*
 * Holds the library records as a list and also by name, along with each library's string
 * parameters. It also declares a set of string constants; the type itself only stores what the
 * constructor receives.
 */
using System.Collections.Generic;
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Caching.Model
{
public class LibLibrary
{
  /// <summary>
  /// The value of each constant equals its identifier, so the literal and the name read the same.
  /// </summary>
  public const string STORAGE_PATH = "STORAGE_PATH";
  public const string MOUNT_NAME = "MOUNT_NAME";
  public const string LIBRARY = "LIBRARY";
  public const string DIRECTORY = "DIRECTORY";
  public const string STATUS = "STATUS";
  public const string TYPE = "TYPE";
  public const string Active = "Active";
  public const string ReadOnly = "ReadOnly";
  public const string Candidate = "Candidate";
  public const string Close = "Close";
  public const string VOLUME = "VOLUME";
  public const string FS = "FS";

  public const string GRStorage2 = "GRStorage2";

  public IReadOnlyList<ILibLibrary> Libraries { get; private set; }

  /// <summary>
  /// Two-level lookup: the outer key is a library name, and the inner dictionary maps one string to
  /// another.
  /// </summary>
  public IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> LibrariesParamsByName { get; private set; }

  public IReadOnlyDictionary<string, ILibLibrary> LibrariesByName { get; private set; }

  public LibLibrary(
    List<ILibLibrary> libraries,
    Dictionary<string, IReadOnlyDictionary<string, string>> librariesParamsByName,
    Dictionary<string, ILibLibrary> librariesByName)
  {
    Libraries = libraries;
    LibrariesParamsByName = librariesParamsByName;
    LibrariesByName = librariesByName;
  }
}
}
