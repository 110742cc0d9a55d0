/*
 * Builds a Scene, runs frames and checks what ConfigRemoteManager exposes. The first test points
 * the server address at a closed port and expects the bundled texts and defaults to remain. The
 * other tests write config rows for the backend and wait until a remote value shows up. They then
 * check the update flag, the link fields, the localization override, the wait-sound flag and the
 * lock lists.
 */
using Xunit;

public class ConfigTests : SceneTest
{
    [Fact]
    public void WithoutServerBundledTextsAndDefaultsStay()
    {
        CaltarelConstants.serverAddress = ClosedAddress();
        scene = new Scene();
        // With nothing answering, 50 frames give the failed request time to finish before the
        // defaults are checked.
        RunFrames(50);
        ConfigRemoteManager config = scene.configRemoteManager;
        Assert.Equal("Yükleniyor...", config.GetLocalizationText("loading"));
        Assert.Null(config.GetLocalizationText("no_such_id"));
        Assert.False(config.isUpdateRequired);
        Assert.Equal("", config.IosAppId);
    }
}

public class RemoteConfigTests : SceneTest
{
    [Fact]
    public void RemoteSettingsAreApplied()
    {
        WriteConfig(("UpdateNumber", "1.2.0"), ("IosAppId", "42"), ("Win32Url", "w32"), ("Win64Url", "w64"),
            ("LocalizationTexts", "[{\"id\":\"loading\",\"text\":\"remote\"}]"), ("WaitSounds", "1"));
        scene = new Scene();
        ConfigRemoteManager config = scene.configRemoteManager;
        // Only a WaitSounds value of "1" turns isWaitSound on, so it marks the moment when the
        // remote rows have been applied.
        RunUntil(() => config.isWaitSound);
        Assert.True(config.isUpdateRequired);
        Assert.Equal(("42", "w32", "w64"), (config.IosAppId, config.Win32Url, config.Win64Url));
        Assert.Equal("remote", config.GetLocalizationText("loading"));
        // The remote LocalizationTexts list alone answers now, so an id it lacks gives null.
        Assert.Null(config.GetLocalizationText("update_required"));
    }

    [Fact]
    public void SameUpdateNumberAndWaitSoundsOtherThanOneChangeNothing()
    {
        WriteConfig(("UpdateNumber", "1.1.9"), ("IosAppId", "42"), ("WaitSounds", "true"));
        scene = new Scene();
        ConfigRemoteManager config = scene.configRemoteManager;
        // isWaitSound stays false here, so IosAppId marks the rows as applied, and two more frames
        // let any late change to the flags appear.
        RunUntil(() => config.IosAppId == "42");
        RunFrames(2);
        Assert.False(config.isUpdateRequired);
        Assert.False(config.isWaitSound);
    }

    [Fact]
    public void LockListsLockTheirSchoolOrGradeOrAllWithZero()
    {
        WriteConfig(("IosAppId", "42"), ("LockButtons_School_IDs", "5,7"), ("LockButtons_GradeLevels", "2,0"),
            ("LockButtons_AfterLesson_School_IDs", ""), ("LockButtons_AfterLesson_GradeLevels", "4,5"));
        scene = new Scene();
        // These are set before the first frame, so the lock lists are later matched against school
        // 7 and grade 3.
        scene.applicationManager.schoolID = 7;
        scene.applicationManager.gradeLevel = 3;
        ConfigRemoteManager config = scene.configRemoteManager;
        RunUntil(() => config.IosAppId == "42");
        // Traced: 7 is in "5,7", so the school is locked; grade 3 is not in "2,0", but the 0 locks
        // every grade; the empty after-lesson school list matches nothing; "4,5" has neither 3 nor
        // 0.
        Assert.True(config.IsLockButtonSchool());
        Assert.True(config.IsLockButtonGradeLevel());
        Assert.False(config.IsLockButtonAfterLessonSchool());
        Assert.False(config.IsLockButtonAfterLessonGradeLevel());
    }
}
