// Tests share one MariaDB database, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mirodor.Tests;

/// <summary>
/// The connection string of the database the tests run against: the environment variable
/// ConnectionStrings__Default (as the program reads it), else the database .ci/run creates.
/// </summary>
public static class TestDatabase
{
    public static string ConnectionString =>
        Environment.GetEnvironmentVariable("ConnectionStrings__Default")
        ?? "Server=127.0.0.1;Port=3306;Database=mirodor;User ID=mirodor;Password=mirodor;AllowUserVariables=true";
}
