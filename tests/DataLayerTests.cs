/*
 * Drives MySqlHandler against an in-process FakePhp endpoint, checking the form fields each call
 * posts and how answers are split back into results. It then checks the row classes and Convert on
 * plain lists, with no network. Each test sets the fake's Body and Status and makes one handler
 * call whose callback records its arguments. Pump runs the engine until that callback has fired,
 * and only then is the form read. The handler is one shared component reused across tests, so the
 * constructor rewrites its data and connection flags every time.
 */
using System.Collections.Generic;
using DataSql;
using MySql;
using UnityEngine;
using Xunit;
using Space = DataSql.Space;

/// <summary>
/// The rules the data layer rests on: how MySqlHandler writes values and conditions into its form,
/// how it splits the answers, and how the row classes read and write their columns.
/// </summary>
[Collection("Engine")]
public class DataLayerTests : System.IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own listener on its own port and
    /// starts with status 200 and an empty body.
    /// </summary>
    private readonly FakePhp mPhp = new FakePhp();
    private readonly MySqlHandler mHandler;

    public DataLayerTests()
    {
        // A handler left by an earlier test is reused rather than a second component being added.
        mHandler = MySqlHandler.Get != null ? MySqlHandler.Get : new GameObject("MySqlHandler").AddComponent<MySqlHandler>();
        mHandler.Data = ScriptableObject.CreateInstance<MySqlData>();
        mHandler.Data.DefaultPhpServer = mPhp.Url;
        // Reset on every construction because the handler is shared; the connection test turns
        // this off and would otherwise leave it off for later tests.
        mHandler.UsePHPInternalConnectionInfo = true;
    }

    public void Dispose()
    {
        mPhp.Dispose();
    }

    /// <summary>
    /// Fails the test if the condition is still false after 10 seconds of engine time.
    /// </summary>
    private static void Pump(System.Func<bool> done)
    {
        Assert.True(UserActions.Until(done, 10f));
    }

    [Fact]
    public void InsertQuotesEveryValueEscapesQuotesAndWritesNullBare()
    {
        // The surrounding space and newline check that int.Parse, which allows leading and
        // trailing whitespace, still reads the id as 42.
        mPhp.Body = " 42\n";
        string id = null;
        bool error = true;
        // Six values over three columns form two rows of three, in order; the first value holds a
        // double quote and a backslash.
        Assert.True(mHandler.SaveData(new List<string> { "t.a", "t.b", "t.c" }, new List<string> { "x\"y\\z", null, "2", "3", "4", "5" }, "t", (r, e) => { id = r; error = e; }));
        Pump(() => id != null);

        Assert.Equal("Insert", mPhp.Form["Request"]);
        Assert.Equal("(t.a,t.b,t.c)", mPhp.Form["Columns"]);
        // Every value is double-quoted, with each quote and backslash preceded by a backslash, so
        // x"y\z is sent as "x\"y\\z" while null stays bare. Rows are joined by a comma with no
        // space.
        Assert.Equal("(\"x\\\"y\\\\z\",null,\"2\"),(\"3\",\"4\",\"5\")", mPhp.Form["Values"]);
        Assert.Equal("t", mPhp.Form["Table"]);
        Assert.False(error);
        Assert.Equal(42, int.Parse(id));
    }

    [Fact]
    public void InsertWritesNullBareAtTheStartAndEndOfEveryRow()
    {
        mPhp.Body = "1";
        int answers = 0;
        // Nulls at both ends of a row check that no stray quote or comma is written next to them.
        mHandler.SaveData(new List<string> { "a", "b", "c" }, new List<string> { null, "1", null, null, "2", "3" }, "t", (r, e) => answers++);
        Pump(() => answers == 1);
        Assert.Equal("(null,\"1\",null),(null,\"2\",\"3\")", mPhp.Form["Values"]);

        // With one column, three values make three one-value rows; Form holds only the latest
        // request, so this reads the second call's fields.
        mHandler.SaveData(new List<string> { "a" }, new List<string> { null, "x", null }, "t", (r, e) => answers++);
        Pump(() => answers == 2);
        Assert.Equal("(null),(\"x\"),(null)", mPhp.Form["Values"]);
    }

    [Fact]
    public void CreateTableSaysItSentTheRequest()
    {
        mPhp.Body = "ok";
        string answer = null;
        Assert.True(mHandler.CreateTable(new List<string> { "id", "name" }, new List<string> { "INT", "TEXT" }, "t", (r, e) => answer = r));
        Pump(() => answer != null);
        Assert.Equal("Create", mPhp.Form["Request"]);
        // Create joins each name and type with a space and the pairs with a bare comma, unlike the
        // ", " that Update uses below.
        Assert.Equal("id INT,name TEXT", mPhp.Form["Columns"]);
    }

    [Fact]
    public void TheDebugConnectionIsSentUnlessTheCustomOneIsChosen()
    {
        mHandler.UsePHPInternalConnectionInfo = false;
        MySqlConnection Connection(string name)
        {
            MySqlConnection connection = ScriptableObject.CreateInstance<MySqlConnection>();
            // Database name, user and password all take the one word, so either checked field
            // shows which connection was sent.
            connection.DatabaseName = connection.User = connection.Pwd = name;
            return connection;
        }
        mHandler.DebugConnectionInfo = Connection("debug");
        mHandler.CustomConnectionInfo = Connection("custom");
        string answer = null;
        foreach (bool custom in new[] { false, true })
        {
            mHandler.UseCustomConnectionInfo = custom;
            // Cleared each round so Pump waits for this round's answer rather than seeing the
            // previous one.
            answer = null;
            mHandler.DeleteData("t", "t.id = 1", (r, e) => answer = r);
            Pump(() => answer != null);
            Assert.Contains(custom ? "dbname=custom" : "dbname=debug", mPhp.Form["CustomConnection"]);
            Assert.Equal(custom ? "custom" : "debug", mPhp.Form["User"]);
        }
    }

    [Fact]
    public void UpdateWritesTheSetListAndCondition()
    {
        mPhp.Body = "ok";
        string answer = null;
        mHandler.UpdateData(new List<string> { "a", "b" }, new List<string> { "v", null }, "t", "t.id = 3", (r, e) => answer = r);
        Pump(() => answer != null);

        // Update writes each pair as column = value, quoting the value and leaving null bare.
        Assert.Equal("a = \"v\", b = null", mPhp.Form["Values"]);
        Assert.Equal("t.id = 3", mPhp.Form["Condition"]);
    }

    [Fact]
    public void SelectSplitsRowsAndReportsHttpErrors()
    {
        // The trailing semicolon leaves no empty row: the body gives exactly two rows.
        mPhp.Body = "1|a;2|b;";
        List<string> rows = null;
        bool error = true;
        mHandler.GetData(new List<string> { "t.id", "t.name" }, new List<string> { "t" }, (r, e) => { rows = r; error = e; }, "t.id > 0");
        Pump(() => rows != null);
        Assert.Equal("t.id,t.name", mPhp.Form["Columns"]);
        Assert.Equal(new[] { "1|a", "2|b" }, rows);
        Assert.False(error);

        // Status stays 500 only for the rest of this test; the next test gets a fresh fake.
        mPhp.Status = 500;
        mPhp.Body = "Unknown column";
        rows = null;
        // With no column list the handler sends *, and a failing status comes back as error true
        // with the body as the single row.
        mHandler.GetData(null, new List<string> { "t" }, (r, e) => { rows = r; error = e; });
        Pump(() => rows != null);
        Assert.Equal("*", mPhp.Form["Columns"]);
        Assert.True(error);
        Assert.Equal(new[] { "Unknown column" }, rows);
    }

    [Fact]
    public void MultiSendsEachRequestAndSplitsSegments()
    {
        // Three segments separated by # answer the three requests in order. The test expects "no
        // error" to give no rows and a segment ending in ~error to be flagged as an error.
        mPhp.Body = "1|a;2|b#no error#bad column~error";
        List<Response> responses = null;
        List<Request> requests = new List<Request>
        {
            new Request(MySqlData.eFctParameters.SELECT, new List<string> { "t.id", "t.name" }, new List<string> { "t" }),
            new Request(MySqlData.eFctParameters.SELECT, null, new List<string> { "u" }, null, "u.id = 1"),
            new Request(MySqlData.eFctParameters.DELETE, null, new List<string> { "v" }, null, "v.id = 2"),
        };
        Assert.True(mHandler.MultiRequest(requests, (r, e) => responses = r));
        Pump(() => responses != null);

        // The batch is sent as one Multi request. Each request's own fields carry its zero-based
        // index, so Request2 is the third (the delete) and Condition1 is the second request's
        // condition.
        Assert.Equal("Multi", mPhp.Form["Request"]);
        Assert.Equal("Delete", mPhp.Form["Request2"]);
        Assert.Equal("u.id = 1", mPhp.Form["Condition1"]);
        Assert.Equal(3, responses.Count);
        Assert.Equal(new[] { "1|a", "2|b" }, responses[0].GetListResult());
        Assert.Empty(responses[1].GetListResult());
        Assert.True(responses[2].Error);
    }

    [Fact]
    public void MultiReportsAnHttpErrorAsAnError()
    {
        mPhp.Status = 500;
        mPhp.Body = "Internal error";
        List<Response> responses = null;
        bool error = false;
        mHandler.MultiRequest(new List<Request> { new Request(MySqlData.eFctParameters.SELECT, null, new List<string> { "t" }) }, (r, e) => { responses = r; error = e; });
        Pump(() => responses != null);
        // An HTTP failure marks both the whole call and each response as errors.
        Assert.True(error);
        Assert.True(responses[0].Error);
    }

    [Fact]
    public void AddClassKeepsEachIdOnce()
    {
        // A flat list of id, name pairs: the second pair repeats id 4 and the third has an id that
        // is not a number.
        List<string> rows = new List<string> { "4", "IMAGE", "4", "AUDIO", "x", "VIDEO" };
        List<MediaType> types = new List<MediaType>();
        List<int> ids = new List<int>();
        MediaType type = new MediaType();

        // Offsets 0, 2 and 4 are each pair's start. Only the first call returns true and adds to
        // types; the duplicate and the unparsable id both return false. The out value is still
        // filled in both cases, so unparsable.Name is VIDEO.
        Assert.True(type.AddClass(rows, types, ids, 0, 2, out MediaType first));
        Assert.False(type.AddClass(rows, types, ids, 2, 2, out MediaType again));
        Assert.False(type.AddClass(rows, types, ids, 4, 2, out MediaType unparsable));
        Assert.Single(types);
        Assert.Equal(eMediaType.IMAGE, first.Name);
        Assert.Equal(eMediaType.VIDEO, unparsable.Name);
    }

    [Fact]
    public void RowClassesReadTheirColumnsInOrderAndRefuseShortRows()
    {
        // Fourteen cells in Space's column order; the empty cells stand for missing values.
        List<string> row = new List<string> { "7", "Hall", "10", "20", "0", "3", "", "radius=\"10\"", "", "0", "2", "", "70", "2026-01-02 03:04:05" };
        Space space = new Space();
        space.Fill(row);
        Assert.Equal(7, space.Id);
        Assert.Equal(20, space.RotY);
        Assert.Equal(3, space.IdMedia);
        // Double quotes in the options cell are read back as single quotes.
        Assert.Equal("radius='10'", space.Options);
        Assert.Equal(70, space.Fov);

        List<string> values = space.GetValues(false);
        Assert.Equal(Space.GetColumns(false).Count, values.Count);
        // The sound id, read from an empty cell, is written back as null, matching IntToString(0)
        // below.
        Assert.Null(values[Space.GetColumns(false).IndexOf(Space.ID_SOUND)]);
        Assert.Equal("2026-01-02 03:04:05", values[values.Count - 1]);

        // Thirteen cells are one too few, and Fill throws instead of reading part of the row;
        // Hotspot throws the same exception for a row laid out for Space.
        Assert.Throws<System.ArgumentException>(() => new Space().Fill(row.GetRange(0, 13)));
        Assert.Throws<System.ArgumentException>(() => new Hotspot().Fill(row));
    }

    [Fact]
    public void ConvertReadsSqlTextAsTheCodeExpects()
    {
        Assert.True(DataSql.Convert.StringToBool("1", out bool yes) && yes);
        // An empty cell makes StringToBool return false while still setting its out value to true.
        Assert.False(DataSql.Convert.StringToBool("", out bool empty));
        Assert.True(empty);
        Assert.Null(DataSql.Convert.IntToString(0));
        Assert.True(DataSql.Convert.StringToFloat("1.5", out float f) && f == 1.5f);
        Assert.True(DataSql.Convert.StringToEnum("AUDIO", out eMediaType audio) && audio == eMediaType.AUDIO);
        // SOUND is not a member name of eMediaType, so the parse fails.
        Assert.False(DataSql.Convert.StringToEnum("SOUND", out eMediaType none));
    }
}
