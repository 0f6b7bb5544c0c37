using System;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: the engine's state is static, so each test starts from an empty scene at
/// time scale 1, and builds what it needs through the stand-in as the game's scene would hold it.
/// </summary>
public abstract class SceneTest
{
    protected const float Frame = 0.02f;
    protected const int GroundLayer = 6;
    protected const int PlayerLayer = 3;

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

    /// <summary>An object whose fields are filled before Awake, as a scene file does; SetActive(true) wakes it.</summary>
    protected static GameObject Inactive(string name, float x = 0f, float y = 0f)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = new Vector3(x, y, 0f);
        return go;
    }

    protected static void Set(Component target, string field, object value)
    {
        Engine.SetSerializedField(target, field, value);
    }

    protected static BoxCollider2D Box(string name, float x, float y, float width, float height, int layer = 0)
    {
        GameObject go = new GameObject(name);
        go.layer = layer;
        go.transform.position = new Vector3(x, y, 0f);
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        return box;
    }

    /// <summary>An enabled action whose every phase calls the handlers, as PlayerInput's events do.</summary>
    protected static InputAction Bind(string name, params Action<InputAction.CallbackContext>[] handlers)
    {
        InputAction action = new InputAction(name);
        foreach (Action<InputAction.CallbackContext> handler in handlers)
        {
            action.started += handler;
            action.performed += handler;
            action.canceled += handler;
        }
        action.Enable();
        return action;
    }

    /// <summary>What the scripts log while the action runs.</summary>
    protected static string Logged(Action action)
    {
        TextWriter old = Console.Error;
        StringWriter log = new StringWriter();
        Console.SetError(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetError(old);
        }
        return log.ToString();
    }

    /// <summary>A player body standing on a ground box: Rigidbody2D, Animator, PlayerState, collider, PlayerMovement with its GroundCheck.</summary>
    protected static PlayerMovement Mover(float x = 0f)
    {
        Box("Ground", 0f, -1.5f, 40f, 1f, GroundLayer);
        GameObject player = new GameObject("Player");
        player.layer = PlayerLayer;
        player.transform.position = new Vector3(x, 0f, 0f);
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<Animator>();
        player.AddComponent<PlayerState>();
        player.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 1.8f);
        PlayerMovement movement = player.AddComponent<PlayerMovement>();
        movement.groundCheck = player.AddChild("GroundCheck").transform;
        movement.groundCheck.localPosition = new Vector3(0f, -1f, 0f);
        movement.groundLayer = 1 << GroundLayer;
        return movement;
    }

    /// <summary>A fighter as the player prefab holds one: state, combat, a sword child with its hitbox and sparkle, and health.</summary>
    protected static HealthSystem Fighter(string name, float x)
    {
        GameObject player = Inactive(name, x);
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<Animator>();
        player.AddComponent<BoxCollider2D>();
        player.AddComponent<PlayerState>();
        GameObject sword = player.AddChild("Sword");
        BoxCollider2D swordCollider = sword.AddComponent<BoxCollider2D>();
        swordCollider.isTrigger = true;
        player.AddComponent<SetBoxCollider>().boxColliderObject = sword;
        player.AddComponent<PlayerCombat>();
        HealthSystem health = player.AddComponent<HealthSystem>();
        sword.AddComponent<SwordHitbox>().owner = health;
        GameObject sparkle = sword.AddChild("Sparkle");
        sparkle.SetActive(false);
        Set(sword.AddComponent<SwordSparkleController>(), "sparkle", sparkle);
        player.SetActive(true);
        return health;
    }

    protected static void Pair(HealthSystem a, HealthSystem b)
    {
        a.opponent = b;
        b.opponent = a;
    }
}
