/*
 * Runs database setup in a separate application domain whose config points either at a fresh
 * database or at another port, and compares both setup results and the person count.
 */
using System;
using Xunit;

public class DatabaseTests
{
    [Fact]
    public void InitializeDataBase_creates_the_schema_on_a_fresh_database_and_may_run_again()
    {
        Assert.Equal("True True 0", Elsewhere.Run("Port=5432;Database=ga_test", "Port=5432;Database=ga_fresh", e => e.Initialize()));
    }

    [Fact]
    public void InitializeDataBase_answers_false_when_the_server_is_unreachable()
    {
        Assert.Equal("False False -", Elsewhere.Run("Port=5432;", "Port=1;", e => e.Initialize()));
    }
}
