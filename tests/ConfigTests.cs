using Xunit;

public class ConfigTests : SceneTest
{
    [Fact]
    public void WithoutServerBundledTextsAndDefaultsStay()
    {
        CaltarelConstants.serverAddress = ClosedAddress();
        scene = new Scene();
        RunFrames(50);
        ConfigRemoteManager config = scene.configRemoteManager;
        Assert.Equal("Yükleniyor...", config.GetLocalizationText("loading"));
        Assert.Null(config.GetLocalizationText("no_such_id"));
        Assert.False(config.isUpdateRequired);
        Assert.Equal("", config.IosAppId);
    }
}
