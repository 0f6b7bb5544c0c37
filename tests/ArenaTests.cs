using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class ArenaTests : SceneTest
{
    /// <summary>
    /// Puts the two spawn points 6 units apart around spawnX at height 1, and the camera at
    /// cameraX, so each arena can be identified by its camera position.
    /// </summary>
    private static ArenaConfig Arena(float cameraX, float spawnX)
    {
        ArenaConfig arena = new ArenaConfig { cameraPosition = new Vector3(cameraX, 0f, -10f) };
        arena.arenaSpawnPoints[0] = new GameObject("Spawn 1").transform;
        arena.arenaSpawnPoints[0].position = new Vector3(spawnX - 3f, 1f, 0f);
        arena.arenaSpawnPoints[1] = new GameObject("Spawn 2").transform;
        arena.arenaSpawnPoints[1].position = new Vector3(spawnX + 3f, 1f, 0f);
        return arena;
    }

    [Fact]
    public void Job01_PlayersJoinTheArenaAndAreWiredTogether()
    {
        CameraFollow2D camera = Add<CameraFollow2D>("Main Camera");
        GameObject ground = new GameObject("Ground");
        ground.layer = GroundLayer;
        ArenaTiltController tilt = ground.AddComponent<ArenaTiltController>();
        HPBarAnimatorController[] bars = { Add<HPBarAnimatorController>("Bar 1"), Add<HPBarAnimatorController>("Bar 2") };
        GameObject lobby = new GameObject("Lobby");
        lobby.SetActive(false);
        GameObject gameOver = new GameObject("Game Over");
        RuntimeAnimatorController[] animators = { new RuntimeAnimatorController(), new RuntimeAnimatorController() };
        GameObject indicator = GameObject.CreatePrefab("Indicator");
        indicator.AddComponent<DirectionIndicator>();
        GameObject projectile2 = GameObject.CreatePrefab("Projectile P2");

        // The spawner stays inactive until all its references are in place, so whatever it does on
        // activation already sees them.
        GameObject go = Inactive("Spawner");
        PlayerSpawner spawner = go.AddComponent<PlayerSpawner>();
        spawner.arenas = new[] { Arena(0f, 0f), Arena(40f, 40f) };
        Set(spawner, "directionIndicatorPrefab", indicator);
        Set(spawner, "projectilePrefabPlayer2", projectile2);
        Set(spawner, "lobbyUI", lobby);
        Set(spawner, "gameOverUIReference", gameOver);
        Set(spawner, "animators", animators);
        Set(spawner, "groundObject", ground);
        Set(spawner, "cameraFollow", camera);
        Set(spawner, "arenaTiltController", tilt);
        Set(spawner, "hpBarPlayer1", bars[0]);
        Set(spawner, "hpBarPlayer2", bars[1]);
        // Activation is expected to show the lobby and leave the health bars disabled until
        // players join.
        go.SetActive(true);
        Assert.True(lobby.activeSelf);
        Assert.False(bars[0].enabled);
        // Single proves that the camera was moved to exactly one arena's camera position; the
        // later spawn checks use that arena.
        ArenaConfig arena = spawner.arenas.Single(a => a.cameraPosition == camera.transform.position);

        GameObject prefab = GameObject.CreatePrefab("Player");
        prefab.AddComponent<PlayerInput>().actions = new InputActionAsset("LookDirection");
        prefab.AddComponent<Animator>();
        prefab.AddComponent<PlayerState>();
        prefab.AddComponent<HealthSystem>();
        prefab.AddComponent<PlayerAttack>();
        prefab.AddComponent<PlayerMovement>();
        prefab.AddChild("GroundCheck");
        PlayerInput[] players = new PlayerInput[2];
        for (int i = 0; i < 2; i++)
        {
            // Each join pairs a fresh gamepad, and the lobby must be hidden after every join, not
            // only after the second.
            players[i] = PlayerInput.Instantiate(prefab, pairWithDevice: InputSystem.AddDevice<Gamepad>());
            spawner.HandlePlayerJoined(players[i]);
            Assert.False(lobby.activeSelf);
        }

        HealthSystem[] health = players.Select(p => p.GetComponent<HealthSystem>()).ToArray();
        for (int i = 0; i < 2; i++)
        {
            PlayerInput p = players[i];
            // Player i is expected at spawn point i of the chosen arena.
            Assert.Equal(arena.arenaSpawnPoints[i].position, p.transform.position);
            Assert.Same(animators[i], p.GetComponent<Animator>().runtimeAnimatorController);
            Assert.Same(gameOver, health[i].gameOverUI);
            PlayerMovement movement = p.GetComponent<PlayerMovement>();
            Assert.Equal(1 << GroundLayer, movement.groundLayer.value);
            Assert.Same(p.transform.Find("GroundCheck"), movement.groundCheck);
            Assert.Same(health[i], bars[i].playerHealth);
            Assert.True(bars[i].enabled);
            // Each health system must point at the other player's, so index 1 - i gives 1 for
            // player 0 and 0 for player 1.
            Assert.Same(health[1 - i], health[i].opponent);
            DirectionIndicator spawned = p.GetComponentInChildren<DirectionIndicator>();
            Assert.Same(p.transform, spawned.transform.parent);
            Assert.Same(spawned, p.GetComponent<PlayerAttack>().directionIndicator);
            // The look action's value must come through the indicator that the spawner attached
            // under the player.
            p.actions["LookDirection"].SetValue(new Vector2(0f, 1f));
            Assert.Equal(new Vector2(0f, 1f), spawned.GetGlobalLookDirection());
        }
        // Only the second player receives a projectile prefab; the first keeps null.
        Assert.Null(players[0].GetComponent<PlayerAttack>().projectilePrefab);
        Assert.Same(projectile2, players[1].GetComponent<PlayerAttack>().projectilePrefab);
        Assert.Equal("Player2(Clone)", players[1].name);
        Assert.Same(players[0].transform, tilt.player1);
        Assert.Same(players[1].transform, tilt.player2);
    }

    [Fact]
    public void Job20_PlatformTiltsTowardTheEndBothPlayersCrowd()
    {
        ArenaTiltController tilt = Add<ArenaTiltController>("Platform");
        tilt.player1 = new GameObject("P1").transform;
        tilt.player2 = new GameObject("P2").transform;
        tilt.player1.position = new Vector3(-9f, 0f, 0f);
        tilt.player2.position = new Vector3(-8f, 0f, 0f);
        Engine.RunFrame(Frame);
        // One frame already starts the tilt, but only partway; two seconds let it settle at 5
        // degrees with both players near the left end.
        Assert.InRange(Tilt(tilt), 0.4f, 0.6f);
        Run(2f);
        Assert.Equal(5f, Tilt(tilt), 2);

        tilt.player1.position = new Vector3(-10f, 0f, 0f);
        tilt.player2.position = new Vector3(-4.5f, 0f, 0f);
        Run(2f);
        // Players spread across both sides level the platform again.
        Assert.Equal(0f, Tilt(tilt), 2);

        tilt.player1.position = new Vector3(9f, 0f, 0f);
        tilt.player2.position = new Vector3(6f, 0f, 0f);
        Run(2f);
        Assert.Equal(-5f, Tilt(tilt), 2);

        tilt.player2.position = new Vector3(0f, 0f, 0f);
        Run(2f);
        Assert.Equal(0f, Tilt(tilt), 2);
    }

    /// <summary>
    /// localEulerAngles.z comes back in 0..360, so a tilt of -5 reads 355 and is mapped back to 355
    /// - 360 = -5.
    /// </summary>
    private static float Tilt(ArenaTiltController tilt)
    {
        float z = tilt.transform.localEulerAngles.z;
        return z > 180f ? z - 360f : z;
    }

    [Fact]
    public void Job22_PlatformBouncesPlayersThenCoolsDownAndFadesBack()
    {
        BoxCollider2D platformCollider = Box("Platform", 0f, 0f, 3f, 1f);
        SpriteRenderer sprite = platformCollider.gameObject.AddComponent<SpriteRenderer>();
        Animator animator = platformCollider.gameObject.AddComponent<Animator>();
        platformCollider.gameObject.AddComponent<BouncingPlatform>().playerLayer = 1 << PlayerLayer;
        BoxCollider2D player = Box("Player", 0f, 1f, 1f, 1f, PlayerLayer);
        Rigidbody2D body = player.gameObject.AddComponent<Rigidbody2D>();
        BoxCollider2D crate = Box("Crate", 0f, 1f, 1f, 1f);
        Rigidbody2D crateBody = crate.gameObject.AddComponent<Rigidbody2D>();
        Engine.RunFrame(Frame);

        crateBody.linearVelocity = new Vector2(0f, -4f);
        // The crate is not on the player layer, so its velocity must stay as it was.
        platformCollider.gameObject.SendMessage("OnTriggerEnter2D", crate);
        Assert.Equal(new Vector2(0f, -4f), crateBody.linearVelocity);

        body.linearVelocity = new Vector2(2f, -5f);
        platformCollider.gameObject.SendMessage("OnTriggerEnter2D", player);
        // x is kept while y is replaced: -5 becomes 15, and below, 0 also becomes 15, so the
        // bounce sets y rather than adding to it.
        Assert.Equal(new Vector2(2f, 15f), body.linearVelocity);
        Assert.True(animator.GetTrigger("Bounce"));
        Assert.Equal(Color.red, sprite.color);

        body.linearVelocity = Vector2.zero;
        Run(0.3f);
        // At 0.3 seconds the platform is still cooling down and must ignore the player.
        platformCollider.gameObject.SendMessage("OnTriggerEnter2D", player);
        Assert.Equal(Vector2.zero, body.linearVelocity);
        Run(0.3f);
        // The colour is still fading back at 0.6 seconds and is white again by 0.9, when bouncing
        // works once more.
        Assert.NotEqual(Color.white, sprite.color);
        Run(0.3f);
        Assert.Equal(Color.white, sprite.color);
        platformCollider.gameObject.SendMessage("OnTriggerEnter2D", player);
        Assert.Equal(15f, body.linearVelocity.y);
    }

    [Fact]
    public void Job24_SolidBodiesArePushedOutAwayFromTheCentre()
    {
        GameObject pusher = new GameObject("Pusher");
        pusher.AddComponent<BoxCollider2D>();
        pusher.AddComponent<Rigidbody2D>();
        UnstuckPush push = pusher.AddComponent<UnstuckPush>();
        // -1 sets every bit of the mask, so every layer is pushable.
        push.pushableLayers = -1;
        push.boxSize = new Vector2(2f, 2f);
        Rigidbody2D solid = Box("Solid", 0.5f, 0f, 0.5f, 0.5f).gameObject.AddComponent<Rigidbody2D>();
        BoxCollider2D trigger = Box("Trigger", 0f, 0.5f, 0.5f, 0.5f);
        trigger.isTrigger = true;
        trigger.gameObject.AddComponent<Rigidbody2D>();
        BoxCollider2D evading = Box("Evading", -0.5f, 0f, 0.5f, 0.5f);
        evading.gameObject.AddComponent<Rigidbody2D>();
        evading.gameObject.AddComponent<Animator>().Play("PostavaEvade");

        Engine.RunFrame(Frame);
        // The solid box to the right of centre is pushed from 0.5 to 0.6 along x only, while the
        // trigger collider, the body in the evade state and the pusher itself must not move.
        Assert.Equal(0.6f, solid.position.x, 4);
        Assert.Equal(0f, solid.position.y);
        Assert.Equal(new Vector3(0f, 0.5f, 0f), trigger.transform.position);
        Assert.Equal(new Vector3(-0.5f, 0f, 0f), evading.transform.position);
        Assert.Equal(Vector3.zero, pusher.transform.position);
    }
}
