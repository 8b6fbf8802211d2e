/*
 * Names the deployment environments, and a contract exposing the current one, its short name, name
 * addition and production flag.
 */
namespace Talmevio.Abstractions
{
    public enum GryphonEnvironment
    {
        Development,
        Mock,
        Qa,
        Production
    }

    public interface IGryphonEnvironmentResolver
    {
        string NameAddition { get; }

        string ShortName { get; }

        GryphonEnvironment Environment { get; }

        bool IsProduction { get; }
    }
}
