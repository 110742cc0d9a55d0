/*
 * Tests DataManager against Backend.Store and the file-backed PlayerPrefs. Each test starts a
 * scene under its own licence key and calls a DataManager method. It then runs frames until the
 * store shows the upload, and checks the in-memory user data, the saved copy and the uploaded
 * text.
 */
using System.Text.Json;
using UnityEngine;
using Xunit;

public class DataTests : SceneTest
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own key in the shared static
    /// Store.
    /// </summary>
    readonly string licenceKey = Guid.NewGuid().ToString();

    DataManager StartScene()
    {
        scene = new Scene();
        scene.applicationManager.licencekey = licenceKey;
        // One frame runs the Start methods after licencekey is set.
        RunFrames(1);
        return scene.dataManager;
    }

    /// <summary>
    /// Reads back the JSON that DataManager saved under UserDataPrefs in PlayerPrefs.
    /// </summary>
    static DataManager.DataClass Saved() => JsonUtility.FromJson<DataManager.DataClass>(PlayerPrefs.GetString(CaltarelConstants.UserDataPrefs));

    [Fact]
    public void NoContentOnServerCreatesSavesAndUploadsFreshData()
    {
        DataManager data = StartScene();
        data.UserDataContentProcess();
        RunUntil(() => Backend.Store.ContainsKey(licenceKey + "/userdata"));
        Assert.Equal(licenceKey, data.userData.userId);
        Assert.Empty(data.userData.userContent.list);
        Assert.Equal(licenceKey, Saved().userId);
        // Only the content list is uploaded, not the whole user data with its id.
        Assert.Equal("{\"list\":[]}", Backend.Store[licenceKey + "/userdata"]);
    }

    [Fact]
    public void StoredContentReplacesTheLessonsOnly()
    {
        Backend.Store[licenceKey + "/userdata"] = "{\"list\":[{\"kategori_id\":3,\"menu_id\":4,\"sure\":60}]}";
        DataManager data = StartScene();
        // The id is changed before the call, so when "kept" survives, it shows that only
        // userContent is replaced by the stored text.
        data.userData.userId = "kept";
        data.UserDataContentProcess();
        RunUntil(() => data.userData.userContent.list.Count > 0);
        Assert.Equal((3, 4, 60), (data.userData.userContent.list[0].kategori_id, data.userData.userContent.list[0].menu_id, data.userData.userContent.list[0].sure));
        Assert.Equal("kept", data.userData.userId);
        Assert.Single(Saved().userContent.list);
    }

    [Fact]
    public void SessionIsRecordedSavedAndAllSessionsUploaded()
    {
        DataManager data = StartScene();
        // A session begun 90.7 s ago is expected to record sure 90, so the seconds are cut down
        // rather than rounded.
        data.UserDataSessionProcess(DateTime.Now.AddSeconds(-90.7));
        RunUntil(() => Backend.Store.ContainsKey(licenceKey + "/usersessiondata"));
        data.UserDataSessionProcess(DateTime.Now.AddSeconds(-10));
        // Waits for the second upload, the one that holds the 10 s session; the asserts below
        // expect both sessions, in order.
        RunUntil(() => Backend.Store.TryGetValue(licenceKey + "/usersessiondata", out var s) && s.Contains("\"sure\":10"));
        Assert.Equal(90, data.userData.userSession.list[0].sure);
        Assert.Equal(2, Saved().userSession.list.Count);
        var uploaded = JsonUtility.FromJson<DataManager.SessionClass>(Backend.Store[licenceKey + "/usersessiondata"]);
        Assert.Equal(new[] { 90, 10 }, uploaded.list.Select(s => s.sure));
    }

    [Fact]
    public void CoinCountIsReplacedSavedAndUploaded()
    {
        DataManager data = StartScene();
        data.SetUserCoin(7);
        RunUntil(() => Backend.Store.ContainsKey(licenceKey + "/usercoindata"));
        data.SetUserCoin(5);
        // Coins are replaced, not added: 7 and then 5 give 5, not 12.
        RunUntil(() => Backend.Store.TryGetValue(licenceKey + "/usercoindata", out var c) && c == "5");
        Assert.Equal("5", Backend.Store[licenceKey + "/usercoindata"]);
        Assert.Equal(5, data.userData.userCoin);
        Assert.Equal(5, Saved().userCoin);
    }

    [Fact]
    public void LoadUserDataInALaterRunRestoresTheSave()
    {
        DataManager data = StartScene();
        data.userData.userId = licenceKey;
        data.SetUserCoin(5);
        data.UserDataSessionProcess(DateTime.Now.AddSeconds(-30));
        // Unloading destroys the objects, but the PlayerPrefs file remains, as it would for a
        // later run.
        FrameLoop.UnloadScene();
        data = StartScene();
        // The coin count is set to 2 first, so reading back 5 shows that LoadUserData overwrites
        // what is in memory.
        data.userData.userCoin = 2;
        data.LoadUserData();
        Assert.Equal(licenceKey, data.userData.userId);
        Assert.Equal(30, data.userData.userSession.list.Single().sure);
        Assert.Equal(5, data.userData.userCoin);
    }

    [Fact]
    public void SaveLessonOfANonActiveUserRecordsAndUploadsNothing()
    {
        DataManager data = StartScene();
        bool raised = false;
        DataManager.checkMenues += _ => raised = true;
        scene.menuManager.kategoriid = 1;
        data.SaveLesson(DateTime.Now.AddMinutes(-1), DateTime.Now, 60);
        RunFrames(20);
        // Nothing sets userType, so it keeps the enum default Passive, the case this test covers.
        Assert.Equal(CaltarelConstants.UserType.Passive, scene.applicationManager.userType);
        Assert.Empty(data.userData.userContent.list);
        Assert.Equal("", PlayerPrefs.GetString(CaltarelConstants.UserDataPrefs));
        Assert.False(Backend.Store.ContainsKey(licenceKey + "/userdata"));
        Assert.False(raised);
    }
}
