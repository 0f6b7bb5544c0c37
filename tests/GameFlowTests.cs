/*
 * Tests game flow: pausing and restarting, waiting for two gamepads or a held skip, objects that
 * keep working while time is paused, a simple position follower, and an Input System setting
 * applied on activation. Each test changes input, devices or time, then checks Time.timeScale,
 * active flags, transforms, the loaded scene or the log.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

public class GameFlowTests : SceneTest
{
    [Fact]
    public void Job26_PauseTogglesTimeAndRestartLoadsMenu()
    {
        GameController controller = Add<GameController>("GameController");
        InputAction pause = Bind("Pause", controller.OnPause);
        InputAction restart = Bind("Restart", controller.OnRestart);

        // Each fresh Pause press toggles timeScale between 0 and 1. Restart while paused first
        // restores timeScale to 1, and the next frame loads Menu.
        pause.Press();
        Assert.Equal(0f, Time.timeScale);
        pause.Release();
        pause.Press();
        Assert.Equal(1f, Time.timeScale);
        pause.Release();
        pause.Press();
        restart.Press();
        Assert.Equal(1f, Time.timeScale);
        Engine.RunFrame(Frame);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        // Unity's bool conversion is false for a destroyed object, so this confirms the controller
        // did not survive the scene load.
        Assert.False(controller);
    }

    [Fact]
    public void Job25_PlayWaitsForTwoGamepadsOrAHeldSkip()
    {
        GameObject go = Inactive("Monitor");
        ControllerStatusMonitor monitor = go.AddComponent<ControllerStatusMonitor>();
        GameObject missingP1 = monitor.missingP1Object = new GameObject("Missing P1");
        GameObject missingP2 = monitor.missingP2Object = new GameObject("Missing P2");
        GameObject skipMessage = monitor.skipMessageObject = new GameObject("Skip");
        InputAction skip = new InputAction("Skip");
        go.AddComponent<ControllerSkip>().skipActionRef = InputActionReference.Create(skip);
        // With no gamepads, both missing messages show and play is paused. One pad shows only P2's
        // message and the skip hint. Two pads hide all messages and resume, and removing one
        // pauses again.
        go.SetActive(true);
        Assert.True(missingP1.activeSelf && missingP2.activeSelf && !skipMessage.activeSelf);
        Assert.Equal(0f, Time.timeScale);

        Gamepad first = InputSystem.AddDevice<Gamepad>();
        Assert.True(!missingP1.activeSelf && missingP2.activeSelf && skipMessage.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Gamepad second = InputSystem.AddDevice<Gamepad>();
        Assert.True(!missingP1.activeSelf && !missingP2.activeSelf && !skipMessage.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        InputSystem.RemoveDevice(second);
        Assert.Equal(0f, Time.timeScale);

        // Holding skip for 1 s and then letting go does not count toward the 2 s. A hold of 2.1 s
        // resumes play, and after that, removing the remaining pad no longer pauses it or shows
        // P1's message.
        skip.Press();
        Run(1f);
        skip.Release();
        Run(2f);
        Assert.Equal(0f, Time.timeScale);
        skip.Press();
        Run(2.1f);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(missingP2.activeSelf || skipMessage.activeSelf);
        InputSystem.RemoveDevice(first);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(missingP1.activeSelf);
    }

    [Fact]
    public void Job32_TurnsOnUnscaledTimeWhilePausedAndLogsEscape()
    {
        ActiveWhilePaused spinner = Add<ActiveWhilePaused>("Spinner");
        Time.timeScale = 0f;
        Run(0.2f);
        // With timeScale at 0, 0.2 s of run time turns the object 1°, so it rotates at 5° per
        // second of unscaled time.
        Assert.Equal(1f, spinner.transform.localEulerAngles.y, 3);
        Input.PressKey(KeyCode.Escape);
        Assert.Contains("stále reaguji", Logged(() => Engine.RunFrame(Frame)));
    }

    [Fact]
    public void Job33_FollowerKeepsTheTargetPositionPlusOffset()
    {
        FollowPlayer follower = Add<FollowPlayer>("Arrow");
        follower.target = new GameObject("Player").transform;
        follower.target.position = new Vector3(3f, 4f, 0f);
        follower.offset = new Vector3(0f, 1f, 0f);
        Engine.RunFrame(Frame);
        // Target (3, 4, 0) plus offset (0, 1, 0) gives (3, 5, 0).
        Assert.Equal(new Vector3(3f, 5f, 0f), follower.transform.position);
    }

    [Fact]
    public void Job35_SetsTheInputSystemEventByteLimit()
    {
        GameObject go = Inactive("Input fix");
        go.AddComponent<InputSystemFix>().maxEventBytesPerUpdate = 4096;
        // The limit is set before activation, so it reaches InputSystem.settings when the
        // component is enabled.
        go.SetActive(true);
        Assert.Equal(4096, InputSystem.settings.maxEventBytesPerUpdate);
    }
}
