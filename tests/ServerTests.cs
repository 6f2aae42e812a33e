/*
 * Tests the data layer without typed actions. Each test starts the editor and sets the main URL
 * before its calls, then fires asynchronous DataManager or DbManager calls whose callbacks fill
 * locals, and polls with UserActions.Until until those locals are set. LoadUser turns
 * DataManager's status events into a final status and code. The gateway test runs selects, an
 * insert and batched requests through DbManager.
 */
using System.Collections.Generic;
using System.Linq;
using DataSql;
using MySql;
using Xunit;

/// <summary>
/// The data layer against the server's stand-in and MariaDB: sign-in results through DataManager,
/// selects, inserts and multi requests through DbManager.
/// </summary>
[Collection("Engine")]
public class ServerTests
{
    private static (DataManager.eStatusData, string) LoadUser(string login, string password)
    {
        EditorHarness.Start();
        DataManager.eStatusData last = DataManager.eStatusData.NOT_START;
        string code = null;
        // The listener records every status change; the wait below stops at IS_DONE or ERROR, and
        // the message then holds the error code.
        DataManager.Get.OnChangeStatusLoadingData.AddListener((status, msg) => { last = status; code = msg; });
        MainManager.Get.SetMainUrl();
        DataManager.Get.LoadUser(login, password);
        Assert.True(UserActions.Until(() => last == DataManager.eStatusData.IS_DONE || last == DataManager.eStatusData.ERROR));
        return (last, code);
    }

    [Fact]
    public void SignInGivesTheAdminIdAndRefusesTheOthers()
    {
        Assert.Equal(DataManager.eStatusData.IS_DONE, LoadUser("admin", "admin-pass").Item1);
        Assert.Equal(0, DataManager.Get.CurrentUser.Data.Id);
        Assert.Equal("admin@example.test", DataManager.Get.CurrentUser.Data.Email);

        // An existing other user is refused with code -4 and a wrong password with -1, so the two
        // refusals differ by code.
        Assert.Equal((DataManager.eStatusData.ERROR, "-4"), LoadUser("user", "user-pass"));
        Assert.Equal((DataManager.eStatusData.ERROR, "-1"), LoadUser("admin", "wrong"));
    }

    [Fact]
    public void SelectInsertAndMultiGoThroughTheGateway()
    {
        EditorHarness.Start();
        MainManager.Get.SetMainUrl();

        List<Media> medias = null;
        DbManager.GetMedias(1, (list, error) => medias = list);
        Assert.True(UserActions.Until(() => medias != null));
        Assert.Contains(medias, m => m.Url == "Spot.png" && m.IdLibrary == 1);

        DbManager.ErrorDB? none = null;
        List<Space> spaces = null;
        // An unknown space owner id yields NO_RESULT in the error argument; the wait is on the
        // error, because the list may stay null.
        DbManager.GetSpaces(12345, (list, error) => { spaces = list; none = error; });
        Assert.True(UserActions.Until(() => none != null));
        Assert.Equal(DbManager.ErrorDB.NO_RESULT, none);

        string id = null;
        DbManager.NewCategory(new Category("Hall", 0), (newId, error) => id = newId);
        Assert.True(UserActions.Until(() => id != null));
        // The new id arrives as text, hence the Trim before parsing.
        Assert.True(int.Parse(id.Trim()) > 0);

        List<Response> results = null;
        DbManager.ErrorDB? multiError = null;
        List<Request> requests = new List<Request>
        {
            MediaType.GetDefaultSelectRequest(),
            new Request(MySqlData.eFctParameters.SELECT, null, new List<string> { "category" }, null, "category.id = -1"),
        };
        // Results come back in request order: the media-type select gives 6 rows, and the
        // category.id = -1 filter gives an empty list rather than an error.
        DbManager.ExecMultiRequest(requests, (r, e) => { results = r; multiError = e; });
        Assert.True(UserActions.Until(() => multiError != null));
        Assert.Equal(6, results[0].GetListResult().Count);
        Assert.Empty(results[1].GetListResult());

        // multiError is reset so the wait sees only the new call; one select on a missing table
        // makes the whole batch report SQL_ERROR.
        multiError = null;
        requests.Add(new Request(MySqlData.eFctParameters.SELECT, null, new List<string> { "nope" }));
        DbManager.ExecMultiRequest(requests, (r, e) => multiError = e);
        Assert.True(UserActions.Until(() => multiError != null));
        Assert.Equal(DbManager.ErrorDB.SQL_ERROR, multiError);
    }
}
