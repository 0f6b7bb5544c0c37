using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: the engine's state is static, so each test starts from an empty scene at
/// time scale 1, and builds what it needs through the stand-in.
/// </summary>
public abstract class SceneTest
{
    protected const float Frame = 0.02f;

    protected SceneTest()
    {
        Engine.Reset();
    }

    protected static void Run(float seconds)
    {
        for (float t = 0f; t < seconds - 1e-4f; t += Frame)
        {
            Engine.RunFrame(Frame);
        }
    }

    protected static T Add<T>(string name) where T : Component
    {
        return new GameObject(name).AddComponent<T>();
    }

    protected static void Set(Component target, string field, object value)
    {
        Engine.SetSerializedField(target, field, value);
    }
}
