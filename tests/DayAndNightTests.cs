/*
 * Steps the scene in 0.1-second frames and checks at set times that every day fade is fully shown
 * while every night fade is hidden, or the reverse, across two full cycles.
 */
using UnityEngine;
using Xunit;

public class DayAndNightTests : SceneTest
{
    [Fact]
    public void DaysShowThenCrossFadeWithNightsEveryFiveSecondsInALoop()
    {
        // A free port with nothing listening, so nothing answers the scene's requests while only
        // the fades are checked.
        CaltarelConstants.serverAddress = ClosedAddress();
        scene = new Scene();
        float Alpha(FadeScript fade) => fade.GetComponent<CanvasGroup>().alpha;
        void AssertAll(float day, float night)
        {
            Assert.All(scene.dayAndNight.Days, d => Assert.Equal(day, Alpha(d)));
            Assert.All(scene.dayAndNight.Nights, n => Assert.Equal(night, Alpha(n)));
        }
        RunFrames(1, 0.1f);
        AssertAll(1, 0);
        // After these frames 4.6 s have passed, so days still show; the next 20 frames reach 6.6
        // s, past the switch at 5 s, and nights are fully shown.
        RunFrames(45, 0.1f);
        AssertAll(1, 0);
        RunFrames(20, 0.1f);
        AssertAll(0, 1);
        RunFrames(50, 0.1f);
        AssertAll(1, 0);
        RunFrames(50, 0.1f);
        AssertAll(0, 1);
    }
}
