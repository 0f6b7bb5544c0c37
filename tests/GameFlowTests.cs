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
        InputAction pause = new InputAction("Pause");
        InputAction restart = new InputAction("Restart");
        pause.performed += controller.OnPause;
        restart.performed += controller.OnRestart;
        pause.Enable();
        restart.Enable();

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
        Assert.False(controller);
    }
}
