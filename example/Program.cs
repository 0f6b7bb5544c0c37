using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

/// <summary>
/// The start. Does the host's part and no more: builds the arena scene and the prefabs as the
/// game's scene and prefab files hold them, joins two players as PlayerInputManager does, then
/// plays one host event per line of standard input and prints the fighters after each.
/// </summary>
public static class Program
{
    private const float Frame = 0.02f;
    private const int GroundLayer = 6;

    private static readonly string[] ActionNames =
    {
        "Move", "Jump", "Slide", "Attack", "AttackDown", "Feint", "FeintDown", "Block",
        "Shoot", "MeleeAttack", "Collect", "LookDirection", "Restart", "Pause"
    };

    private static readonly List<PlayerInput> players = new List<PlayerInput>();

    public static void Main()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        PlayerSpawner spawner = BuildScene(out GameController gameController);
        GameObject playerPrefab = BuildPlayerPrefab();
        for (int i = 0; i < 2; i++)
        {
            Gamepad pad = InputSystem.AddDevice<Gamepad>();
            PlayerInput player = PlayerInput.Instantiate(playerPrefab, pairWithDevice: pad);
            Wire(player, gameController);
            spawner.HandlePlayerJoined(player);
            players.Add(player);
            Console.WriteLine($"joined {player.name} as player {player.playerIndex + 1}");
        }
        Engine.RunFrame(Frame);
        Print();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0)
            {
                continue;
            }
            Console.WriteLine("> " + line.Trim());
            if (!Play(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries)))
            {
                Console.WriteLine("cannot read: " + line.Trim());
                continue;
            }
            Engine.RunFrame(Frame);
            Print();
        }
    }

    // ---- the scene ----

    private static GameObject Inactive(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    private static PlayerSpawner BuildScene(out GameController gameController)
    {
        GameObject cameraObject = Inactive("Main Camera");
        cameraObject.tag = "MainCamera";
        cameraObject.transform.position = new Vector3(0f, 0f, -10f);
        Camera camera = cameraObject.AddComponent<Camera>();
        camera.orthographic = true;
        CameraFollow2D cameraFollow = cameraObject.AddComponent<CameraFollow2D>();
        HPBarFollowCamera barsFollow = cameraObject.AddComponent<HPBarFollowCamera>();

        GameObject ground = Inactive("Ground");
        ground.layer = GroundLayer;
        ground.transform.position = new Vector3(0f, -3f, 0f);
        ground.AddComponent<BoxCollider2D>().size = new Vector2(24f, 1f);
        ArenaTiltController tilt = ground.AddComponent<ArenaTiltController>();

        HPBarAnimatorController[] bars = new HPBarAnimatorController[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject bar = Inactive("HP Bar " + (i + 1));
            bar.AddComponent<SpriteRenderer>();
            bar.AddComponent<Animator>();
            bars[i] = bar.AddComponent<HPBarAnimatorController>();
            barsFollow.items.Add(new HPBarFollowCamera.Item
            {
                target = bar.transform,
                anchor = i == 0 ? HPBarFollowCamera.Anchor.TopLeft : HPBarFollowCamera.Anchor.TopRight,
                margin = new Vector2(1.5f, 0.5f)
            });
        }

        GameObject lobby = new GameObject("Lobby UI");
        GameObject gameOver = Inactive("Game Over UI");

        GameObject monitorObject = Inactive("Controller Status");
        ControllerStatusMonitor monitor = monitorObject.AddComponent<ControllerStatusMonitor>();
        monitor.missingP1Object = new GameObject("Missing P1");
        monitor.missingP2Object = new GameObject("Missing P2");
        monitor.skipMessageObject = new GameObject("Skip Message");

        gameController = Add<GameController>("Game Controller");
        Add<InputSystemFix>("Input System Fix");
        Add<SprayTrailManager>("Spray Trail Manager");

        GameObject spawnerObject = Inactive("Player Spawner");
        PlayerSpawner spawner = spawnerObject.AddComponent<PlayerSpawner>();
        spawner.arenas = new[]
        {
            Arena("Arena A", new Vector3(0f, 0f, -10f), -4f),
            Arena("Arena B", new Vector3(0f, 1f, -10f), -6f)
        };
        Engine.SetSerializedField(spawner, "directionIndicatorPrefab", BuildIndicatorPrefab());
        Engine.SetSerializedField(spawner, "projectilePrefabPlayer2", BuildProjectilePrefab("Projectile P2", Color.blue));
        Engine.SetSerializedField(spawner, "lobbyUI", lobby);
        Engine.SetSerializedField(spawner, "gameOverUIReference", gameOver);
        Engine.SetSerializedField(spawner, "animators", new[] { new RuntimeAnimatorController { name = "Player1" }, new RuntimeAnimatorController { name = "Player2" } });
        Engine.SetSerializedField(spawner, "groundObject", ground);
        Engine.SetSerializedField(spawner, "cameraFollow", cameraFollow);
        Engine.SetSerializedField(spawner, "HP_Bar", bars[0].gameObject);
        Engine.SetSerializedField(spawner, "arenaTiltController", tilt);
        Engine.SetSerializedField(spawner, "hpBarPlayer1", bars[0]);
        Engine.SetSerializedField(spawner, "hpBarPlayer2", bars[1]);

        foreach (GameObject go in new[] { cameraObject, ground, bars[0].gameObject, bars[1].gameObject, monitorObject, spawnerObject })
        {
            go.SetActive(true);
        }
        return spawner;
    }

    private static T Add<T>(string name) where T : Component
    {
        return new GameObject(name).AddComponent<T>();
    }

    private static ArenaConfig Arena(string name, Vector3 cameraPosition, float spawnX)
    {
        ArenaConfig arena = new ArenaConfig { cameraPosition = cameraPosition };
        for (int i = 0; i < 2; i++)
        {
            Transform point = new GameObject(name + " Spawn " + (i + 1)).transform;
            point.position = new Vector3(i == 0 ? spawnX : -spawnX, -1.5f, 0f);
            arena.arenaSpawnPoints[i] = point;
        }
        return arena;
    }

    // ---- the prefabs ----

    private static GameObject BuildPlayerPrefab()
    {
        GameObject player = GameObject.CreatePrefab("Player");
        player.AddComponent<PlayerInput>().actions = new InputActionAsset(ActionNames);
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<Animator>();
        player.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 1.8f);
        player.AddComponent<PlayerState>();

        player.AddChild("GroundCheck").transform.localPosition = new Vector3(0f, -1f, 0f);
        GameObject wallCheck = player.AddChild("WallCheck");
        wallCheck.transform.localPosition = new Vector3(0.5f, 0f, 0f);
        SlideParticles slideParticles = player.AddComponent<SlideParticles>();
        GameObject grass = GameObject.CreatePrefab("Grass");
        ParticleSystem grassSystem = slideParticles.grassParticles = grass.AddComponent<ParticleSystem>();
        grassSystem.main.duration = 0.5f;
        grassSystem.main.startLifetime = new ParticleSystem.MinMaxCurve(0.3f);
        PlayerMovement movement = player.AddComponent<PlayerMovement>();
        movement.wallCheck = wallCheck.transform;
        movement.wallLayer = 1 << GroundLayer;
        movement.slideParticles = slideParticles;

        GameObject sword = player.AddChild("Sword");
        sword.transform.localPosition = new Vector3(0.9f, 0f, 0f);
        BoxCollider2D swordCollider = sword.AddComponent<BoxCollider2D>();
        swordCollider.isTrigger = true;
        swordCollider.size = new Vector2(1f, 0.3f);
        player.AddComponent<PlayerCombat>();
        player.AddComponent<SetBoxCollider>().boxColliderObject = sword;

        GameObject block = player.AddChild("Block");
        BoxCollider2D blockCollider = block.AddComponent<BoxCollider2D>();
        blockCollider.isTrigger = true;
        player.AddComponent<PlayerBlock>().blockCollider = blockCollider;

        PlayerAttack attack = player.AddComponent<PlayerAttack>();
        attack.projectilePrefab = BuildProjectilePrefab("Projectile", Color.white);
        attack.meleeHitboxPrefab = BuildMeleeHitboxPrefab();

        HealthSystem health = player.AddComponent<HealthSystem>();
        sword.AddComponent<SwordHitbox>().owner = health;
        SwordSparkleController sparkle = sword.AddComponent<SwordSparkleController>();
        GameObject sparkleObject = sword.AddChild("Sparkle");
        sparkleObject.SetActive(false);
        Engine.SetSerializedField(sparkle, "sparkle", sparkleObject);
        return player;
    }

    private static GameObject BuildProjectilePrefab(string name, Color endColor)
    {
        GameObject projectile = GameObject.CreatePrefab(name);
        projectile.AddComponent<SpriteRenderer>();
        ProjectileBounce bounce = projectile.AddComponent<ProjectileBounce>();
        bounce.hitLayers = 1 << 0;
        bounce.bounceLayers = 1 << GroundLayer;

        GameObject lightObject = projectile.AddChild("Light");
        lightObject.AddComponent<Light2D>();
        ProjectileColorBySpeed color = projectile.AddComponent<ProjectileColorBySpeed>();
        color.lightGameObject = lightObject;
        color.endColor = endColor;

        GameObject decal = GameObject.CreatePrefab("Spray Decal");
        decal.AddComponent<SpriteRenderer>();
        SprayTrailGenerator trail = projectile.AddComponent<SprayTrailGenerator>();
        trail.trailDecalPrefab = decal;
        trail.availableGraffitiSprites = new[] { new Sprite { name = "Tag A" }, new Sprite { name = "Tag B" } };

        GameObject soundObject = projectile.AddChild("Sound");
        soundObject.AddComponent<AudioSource>();
        SoundPlayer sound = soundObject.AddComponent<SoundPlayer>();
        sound.defaultSound = new AudioClip { name = "Flight" };
        sound.soundMappings.Add(new TagSoundPair { tag = "Untagged", soundClip = new AudioClip { name = "Thud" } });
        bounce.soundPlayerComponent = sound;
        return projectile;
    }

    private static GameObject BuildMeleeHitboxPrefab()
    {
        GameObject hitbox = GameObject.CreatePrefab("Melee Hitbox");
        hitbox.AddComponent<MeleeHitbox>();
        hitbox.AddComponent<BoxCollider2D>().isTrigger = true;
        hitbox.AddComponent<Rigidbody2D>();
        return hitbox;
    }

    private static GameObject BuildIndicatorPrefab()
    {
        GameObject indicator = GameObject.CreatePrefab("Direction Indicator");
        GameObject arrow = indicator.AddChild("Arrow");
        indicator.AddComponent<DirectionIndicator>().arrowRenderer = arrow.AddComponent<SpriteRenderer>();
        return indicator;
    }

    // ---- joining: the prefab's action events, as PlayerInput's Unity events invoke them ----

    private static void Wire(PlayerInput player, GameController gameController)
    {
        PlayerMovement movement = player.GetComponent<PlayerMovement>();
        PlayerCombat combat = player.GetComponent<PlayerCombat>();
        PlayerAttack attack = player.GetComponent<PlayerAttack>();
        Dictionary<string, Action<InputAction.CallbackContext>> handlers = new Dictionary<string, Action<InputAction.CallbackContext>>
        {
            ["Move"] = movement.OnMove,
            ["Jump"] = movement.OnJump,
            ["Slide"] = movement.OnSlide,
            ["Attack"] = combat.Attack,
            ["AttackDown"] = combat.AttackDown,
            ["Feint"] = combat.Feint,
            ["FeintDown"] = combat.FeintDown,
            ["Block"] = player.GetComponent<PlayerBlock>().Block,
            ["Shoot"] = attack.OnShoot,
            ["MeleeAttack"] = attack.OnMeleeAttack,
            ["Collect"] = attack.OnCollect,
            ["Restart"] = gameController.OnRestart,
            ["Pause"] = gameController.OnPause
        };
        foreach (KeyValuePair<string, Action<InputAction.CallbackContext>> pair in handlers)
        {
            InputAction action = player.actions[pair.Key];
            action.started += pair.Value;
            action.performed += pair.Value;
            action.canceled += pair.Value;
        }
    }

    // ---- the host events ----

    private static bool Play(string[] words)
    {
        if (words[0] == "wait")
        {
            if (words.Length != 2 || !float.TryParse(words[1], out float seconds))
            {
                return false;
            }
            for (float t = Frame; t < seconds; t += Frame)
            {
                Engine.RunFrame(Frame);
            }
            return true;
        }
        if (words.Length < 2 || !int.TryParse(words[0], out int number) || number < 1 || number > players.Count)
        {
            return false;
        }
        PlayerInput player = players[number - 1];
        string name = words[1];
        if (name == "hit")
        {
            Hit(player, players[2 - number]);
            return true;
        }
        if (!ActionNames.Contains(name))
        {
            foreach (GameObject go in Family(player.gameObject))
            {
                go.SendMessage(name);
            }
            return true;
        }
        InputAction action = player.actions[name];
        List<float> values = new List<float>();
        foreach (string word in words.Skip(2))
        {
            if (word == "release" && words.Length == 3)
            {
                action.Release();
                return true;
            }
            if (!float.TryParse(word, out float value))
            {
                return false;
            }
            values.Add(value);
        }
        if (values.Count == 0)
        {
            action.Press();
        }
        else if (values.Count == 1)
        {
            action.SetValue(values[0]);
        }
        else if (values.Count == 2)
        {
            action.SetValue(new Vector2(values[0], values[1]));
        }
        else
        {
            return false;
        }
        return true;
    }

    private static IEnumerable<GameObject> Family(GameObject go)
    {
        yield return go;
        for (int i = 0; i < go.transform.childCount; i++)
        {
            foreach (GameObject child in Family(go.transform.GetChild(i).gameObject))
            {
                yield return child;
            }
        }
    }

    /// <summary>The attacker's sword touches the defender, delivered as the physics engine would.</summary>
    private static void Hit(PlayerInput attacker, PlayerInput defender)
    {
        if (!attacker || !defender)
        {
            return;
        }
        GameObject sword = attacker.transform.Find("Sword").gameObject;
        Collider2D swordCollider = sword.GetComponent<Collider2D>();
        Collider2D defenderCollider = defender.GetComponent<Collider2D>();
        if (!swordCollider.enabled)
        {
            return;
        }
        sword.SendMessage("OnTriggerEnter2D", defenderCollider);
        defender.gameObject.SendMessage("OnTriggerEnter2D", swordCollider);
    }

    private static void Print()
    {
        foreach (PlayerInput player in players)
        {
            if (!player)
            {
                Console.WriteLine($"P{players.IndexOf(player) + 1} gone");
                continue;
            }
            PlayerState s = player.GetComponent<PlayerState>();
            string flags = string.Join(",", new[]
            {
                s.isAttacking ? "attacking" : null, s.isSliding ? "sliding" : null, s.isEvading ? "evading" : null,
                s.isEvadingDown ? "evadingDown" : null, s.isFeinting ? "feinting" : null,
                s.isKnockedBack ? "knockedBack" : null, s.isBlocking ? "blocking" : null
            }.Where(f => f != null));
            Console.WriteLine($"P{player.playerIndex + 1} pos={(Vector2)player.transform.position} vel={player.GetComponent<Rigidbody2D>().linearVelocity} " +
                $"hp={player.GetComponent<HealthSystem>().currentHealth} ammo={player.GetComponent<PlayerAttack>().CurrentProjectiles} " +
                $"flags={(flags.Length > 0 ? flags : "-")}");
        }
        Console.WriteLine($"scene={SceneManager.GetActiveScene().name} timeScale={Time.timeScale}");
    }
}
