/*
 * Wraps one IRubricCl record, set once in the constructor.
 */
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Platform.Storage.Services.Caching.Model
{
  public class Rubric
  {
    public IRubricCl RubricCl { get; private set; }

    public Rubric(IRubricCl rubric)
    {
      RubricCl = rubric;
    }
  }
}
