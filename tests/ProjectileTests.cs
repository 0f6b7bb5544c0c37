/*
 * Exercises shooting, melee, aiming, projectile physics, projectile colour and light, collision
 * sounds and spray trails in the scripted scene. Helpers build a launched projectile, a shooter
 * carrying PlayerAttack with projectile and melee hitbox prefabs and a DirectionIndicator child,
 * and a query for every live ProjectileBounce. The tests drive input actions, send collision
 * messages by name and step frames, then assert on velocities, positions, health, renderer state
 * and audio. The aim flows from the indicator's look action into PlayerAttack, which decides where
 * shots and the held hitbox go.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using Xunit;

public class ProjectileTests : SceneTest
{
    private static ProjectileBounce Projectile(float x, float y, Vector2 velocity)
    {
        // The projectile is built while inactive so that its layer masks are set before it wakes.
        // It hits layer 0, bounces off the ground layer, and is launched only after activation.
        GameObject go = Inactive("Projectile", x, y);
        ProjectileBounce projectile = go.AddComponent<ProjectileBounce>();
        projectile.hitLayers = 1 << 0;
        projectile.bounceLayers = 1 << GroundLayer;
        go.SetActive(true);
        projectile.Launch(velocity);
        return projectile;
    }

    /// <summary>A shooter with PlayerAttack and a direction indicator child, its LookDirection bound as the spawner routes it.</summary>
    private static PlayerAttack Shooter(out InputAction look, out DirectionIndicator indicator)
    {
        // The prefabs and the indicator with its arrow renderer are all attached before
        // SetActive(true). The look action is bound afterwards and is returned through an out
        // parameter so tests can aim.
        GameObject player = Inactive("Player");
        player.AddComponent<PlayerState>();
        player.AddComponent<BoxCollider2D>();
        PlayerAttack attack = player.AddComponent<PlayerAttack>();
        GameObject projectile = GameObject.CreatePrefab("Projectile");
        projectile.AddComponent<ProjectileBounce>().bounceLayers = 0;
        attack.projectilePrefab = projectile;
        GameObject hitbox = GameObject.CreatePrefab("Melee Hitbox");
        hitbox.AddComponent<MeleeHitbox>();
        hitbox.AddComponent<BoxCollider2D>().isTrigger = true;
        hitbox.AddComponent<Rigidbody2D>();
        attack.meleeHitboxPrefab = hitbox;
        GameObject indicatorObject = player.AddChild("Indicator");
        indicator = indicatorObject.AddComponent<DirectionIndicator>();
        indicator.arrowRenderer = indicatorObject.AddChild("Arrow").AddComponent<SpriteRenderer>();
        player.SetActive(true);
        look = Bind("LookDirection", indicator.OnLookDirection);
        return attack;
    }

    private static ProjectileBounce[] Flying()
    {
        // The query is unsorted. Tests assert it is empty while the projectile prefab exists, so
        // prefabs are not counted here.
        return Object.FindObjectsByType<ProjectileBounce>(FindObjectsSortMode.None);
    }

    [Fact]
    public void Job08_ShootSpendsAmmoAlongTheAimAndCollectPicksUp()
    {
        PlayerAttack attack = Shooter(out InputAction look, out DirectionIndicator indicator);
        InputAction shoot = Bind("Shoot", attack.OnShoot);
        InputAction collect = Bind("Collect", attack.OnCollect);
        Run(0.6f);

        shoot.Press();
        // With no look input yet, a press fires nothing.
        Assert.Empty(Flying());
        look.SetValue(new Vector2(0f, 1f));
        Engine.RunFrame(Frame);
        shoot.Release();
        // After aiming up and running a frame, Release followed by Press gives a fresh started
        // phase. The shot takes one projectile, leaving 4.
        shoot.Press();
        Assert.Equal(4, attack.CurrentProjectiles);
        ProjectileBounce projectile = Assert.Single(Flying());
        Assert.Equal(new Vector2(0f, 15f), projectile.velocity);
        // The projectile flies at 15 along the aim and spawns 0.5 along it from the player's
        // origin.
        Assert.Equal(new Vector3(0f, 0.5f, 0f), projectile.transform.position);

        Engine.RunFrame(Frame);
        collect.Press();
        Engine.RunFrame(Frame);
        Assert.Equal(5, attack.CurrentProjectiles);
        // One frame after the shot the projectile is still near the player. Collect puts it back
        // in the inventory, bringing the count to 5, and removes it from the scene.
        Assert.Empty(Flying());
    }

    [Fact]
    public void AttackRules_CooldownEmptyAmmoAndFullInventory()
    {
        PlayerAttack attack = Shooter(out InputAction look, out DirectionIndicator indicator);
        attack.startingProjectiles = 2;
        attack.maxInventoryProjectiles = 2;
        // A collection radius of 100 reaches every projectile this test fires, and a cap of 2
        // equals the starting stock.
        attack.collectionRadius = 100f;
        InputAction shoot = Bind("Shoot", attack.OnShoot);
        InputAction collect = Bind("Collect", attack.OnCollect);
        look.SetValue(new Vector2(1f, 0f));
        Run(0.6f);

        shoot.Press();
        shoot.Release();
        shoot.Press();
        // Two presses with no frame between them fire only once, so a cooldown separates shots.
        Assert.Equal(1, attack.CurrentProjectiles);
        Run(0.52f);
        shoot.Release();
        shoot.Press();
        // After 0.52 s the second shot is allowed, emptying the inventory.
        Assert.Equal(0, attack.CurrentProjectiles);
        Run(0.52f);
        shoot.Release();
        shoot.Press();
        // A press with no ammo fires nothing: only the two earlier projectiles are flying.
        Assert.Equal(2, Flying().Length);

        collect.Press();
        Engine.RunFrame(Frame);
        // Collect brings both back, up to the cap of 2.
        Assert.Equal(2, attack.CurrentProjectiles);
        Run(0.52f);
        shoot.Release();
        shoot.Press();
        attack.maxInventoryProjectiles = 0;
        collect.Release();
        collect.Press();
        Engine.RunFrame(Frame);
        // With one projectile fired and the cap lowered to 0, collect still removes the flying
        // projectile but does not add it, so the count stays at 1.
        Assert.Equal(1, attack.CurrentProjectiles);
        Assert.Empty(Flying());
    }

    [Fact]
    public void Job09_HeldMeleeSpawnsAFollowingHitboxThatHitsOncePerSwing()
    {
        PlayerAttack attack = Shooter(out InputAction look, out DirectionIndicator indicator);
        // The shooter gets its own HealthSystem so the test can check that the hitbox spares its
        // owner.
        HealthSystem owner = attack.gameObject.AddComponent<HealthSystem>();
        InputAction melee = Bind("MeleeAttack", attack.OnMeleeAttack);
        look.SetValue(new Vector2(1f, 0f));
        Engine.RunFrame(Frame);
        // A right look shows the arrow before any melee.
        Assert.True(indicator.arrowRenderer.enabled);

        melee.Press();
        MeleeHitbox hitbox = Object.FindFirstObjectByType<MeleeHitbox>();
        // The hitbox exists as soon as melee is pressed, placed 0.5 along the aim.
        Assert.Equal(new Vector3(0.5f, 0f, 0f), hitbox.transform.position);
        Engine.RunFrame(Frame);
        // While melee is held, the next frame hides the arrow.
        Assert.False(indicator.arrowRenderer.enabled);
        look.SetValue(new Vector2(0f, -1f));
        Engine.RunFrame(Frame);
        // Turning the aim down moves the held hitbox to (0, -0.5), so it follows the aim each
        // frame.
        Assert.Equal(new Vector3(0f, -0.5f, 0f), hitbox.transform.position);

        ProjectileBounce projectile = Projectile(3f, 3f, new Vector2(10f, 0f));
        projectile.gameObject.layer = 9;
        projectile.gameObject.AddComponent<BoxCollider2D>();
        hitbox.gameObject.SendMessage("OnTriggerEnter2D", projectile.GetComponent<Collider2D>());
        // A projectile on layer 9 that enters the hitbox is sent along the current downward aim at
        // 15.
        Assert.Equal(new Vector2(0f, -15f), projectile.velocity);

        HealthSystem target = Add<HealthSystem>("Target");
        target.gameObject.AddComponent<Rigidbody2D>();
        target.transform.position = new Vector3(2f, 0f, 0f);
        BoxCollider2D targetCollider = target.gameObject.AddComponent<BoxCollider2D>();
        Engine.RunFrame(Frame);
        hitbox.gameObject.SendMessage("OnTriggerEnter2D", attack.GetComponent<Collider2D>());
        // The owner's own collider entering does no damage: its health stays at 20.
        Assert.Equal(20, owner.currentHealth);
        hitbox.gameObject.SendMessage("OnTriggerEnter2D", targetCollider);
        Assert.Equal(19, target.currentHealth);
        // The target drops from 20 to 19 and is pushed at 8 along +x.
        Assert.Equal(8f, target.GetComponent<Rigidbody2D>().linearVelocity.x);
        Run(0.6f);
        hitbox.gameObject.SendMessage("OnTriggerEnter2D", targetCollider);
        // A second enter in the same swing does nothing, even 0.6 s later.
        Assert.Equal(19, target.currentHealth);

        hitbox.ResetHitTargets();
        hitbox.gameObject.SendMessage("OnTriggerEnter2D", targetCollider);
        // ResetHitTargets clears the record of targets already hit, so the next enter deals 1 more
        // damage.
        Assert.Equal(18, target.currentHealth);

        melee.Release();
        Engine.RunFrame(Frame);
        Assert.False(hitbox);
        // Releasing melee destroys the hitbox by the next frame, leaving none in the scene.
        Assert.Null(Object.FindFirstObjectByType<MeleeHitbox>());
    }

    [Fact]
    public void Job10_ArrowFollowsTheStickOnItsCircleAndHides()
    {
        GameObject player = Inactive("Player");
        GameObject go = player.AddChild("Indicator");
        DirectionIndicator indicator = go.AddComponent<DirectionIndicator>();
        // The radius of 2 sets how far the arrow sits from the indicator.
        indicator.debugCircleRadius = 2f;
        SpriteRenderer arrow = indicator.arrowRenderer = go.AddChild("Arrow").AddComponent<SpriteRenderer>();
        player.SetActive(true);
        InputAction look = Bind("LookDirection", indicator.OnLookDirection);

        look.SetValue(new Vector2(0.6f, 0.8f));
        Engine.RunFrame(Frame);
        Assert.True(arrow.enabled);
        Assert.Equal(new Vector3(1.2f, 1.6f, 0f), arrow.transform.localPosition);
        // The look (0.6, 0.8) is a unit vector, so the arrow sits at 2 × it = (1.2, 1.6). It turns
        // 36.87 degrees clockwise from straight up, which reads back as 323.13 and is compared to
        // one place.
        Assert.Equal(360f - 36.87f, arrow.transform.localEulerAngles.z, 1);

        player.transform.localScale = new Vector3(-1f, 1f, 1f);
        Engine.RunFrame(Frame);
        Assert.Equal(new Vector3(-1.2f, 1.6f, 0f), arrow.transform.localPosition);
        Assert.Equal(1.2f, arrow.transform.position.x, 4);
        // With the parent flipped to scale x -1, the local position is mirrored to -1.2 so the
        // world x stays at 1.2. The arrow's own scale x becomes -1.
        Assert.Equal(-1f, arrow.transform.localScale.x);

        look.SetValue(new Vector2(0.1f, 0.1f));
        Engine.RunFrame(Frame);
        // A small stick value of (0.1, 0.1), about 0.14 long, hides the arrow.
        Assert.False(arrow.enabled);
        look.SetValue(new Vector2(0f, 1f));
        Engine.RunFrame(Frame);
        Assert.True(arrow.enabled);
        look.SetValue(Vector2.zero);
        Engine.RunFrame(Frame);
        // A zero look hides the arrow as well.
        Assert.False(arrow.enabled);

        look.SetValue(new Vector2(0f, 1f));
        indicator.IsIndicatorOverrideActive = true;
        Assert.False(arrow.enabled);
        Engine.RunFrame(Frame);
        Assert.False(indicator.IsIndicatorVisible);
        // Setting the override hides the arrow at once, and it stays hidden through a frame with
        // an upward look. GetGlobalLookDirection still reports (0, 1).
        Assert.Equal(new Vector2(0f, 1f), indicator.GetGlobalLookDirection());
    }

    [Fact]
    public void Job11_ProjectileBouncesOffWallsHitsTargetsAndSticks()
    {
        // The wall is on the ground layer, so it is in the projectile's bounce mask. Its left face
        // is at x 2.5.
        Box("Wall", 3f, 0f, 1f, 10f, GroundLayer);
        ProjectileBounce projectile = Projectile(0f, 0f, new Vector2(10f, 0f));
        Run(0.3f);
        Assert.True(projectile.velocity.x < 0f);
        // After 0.3 s the projectile has turned back. The expected speed is (10 − 5 × 0.02) × 0.8
        // = 7.92, compared to three places.
        Assert.Equal((10f - 5f * Frame) * 0.8f, projectile.velocity.magnitude, 3);
        Assert.True(projectile.transform.position.x < 2.5f);

        projectile.bounceLayers = -1;
        BoxCollider2D target = Box("Target", -2f, 0f, 1f, 1f);
        HealthSystem health = target.gameObject.AddComponent<HealthSystem>();
        Run(0.5f);
        // A bounce mask of -1 sets every bit, so the layer-0 target also bounces the projectile.
        // The hit within 0.5 s costs 1 health.
        Assert.Equal(19, health.currentHealth);
        Run(0.3f);
        // After the target, the projectile heads back toward +x.
        Assert.True(projectile.velocity.x > 0f);

        ProjectileBounce last = Projectile(0f, 4f, new Vector2(10f, 0f));
        last.maxBounces = 1;
        Run(0.4f);
        Assert.False(last.enabled);
        // A projectile allowed one bounce, at y 4 within the wall's y range of -5 to 5, is
        // expected to stop when it reaches the wall: disabled, with zero velocity.
        Assert.Equal(Vector2.zero, last.velocity);
    }

    [Fact]
    public void ProjectileRules_StickWhenSlowPassInvulnerableCapReboundAndBounceApart()
    {
        Box("Floor", 0f, -1f, 20f, 1f, GroundLayer);
        ProjectileBounce slow = Projectile(0f, 0f, new Vector2(0f, -0.3f));
        Engine.RunFrame(Frame);
        Assert.False(slow.enabled);
        // The floor's top is at -0.5. A projectile falling at 0.3 stops on the first frame,
        // disabled and resting at that height.
        Assert.Equal(-0.5f, slow.transform.position.y, 3);
        slow.Rebound(Vector2.up, 2f);
        // Rebound on a stopped projectile leaves its velocity at zero.
        Assert.Equal(Vector2.zero, slow.velocity);

        BoxCollider2D ghost = Box("Invulnerable", 2f, 3f, 1f, 1f, 8);
        HealthSystem health = ghost.gameObject.AddComponent<HealthSystem>();
        ProjectileBounce passing = Projectile(0f, 3f, new Vector2(10f, 0f));
        passing.hitLayers = (1 << 0) | (1 << 8);
        Run(0.5f);
        Assert.Equal(20, health.currentHealth);
        // The layer-8 box spans x 1.5 to 2.5 and is in the hit mask. Even so, its health stays at
        // 20 and the projectile carries on past x 3.
        Assert.True(passing.transform.position.x > 3f);

        passing.Rebound(new Vector2(-1f, 0f), 5f);
        // A rebound along (-1, 0) with a strength of 5 is expected to give exactly 30 along that
        // direction.
        Assert.Equal(new Vector2(-30f, 0f), passing.velocity);

        ProjectileBounce a = Projectile(0f, 6f, new Vector2(5f, 0f));
        ProjectileBounce b = Projectile(0.05f, 6f, new Vector2(-5f, 0f));
        Engine.RunFrame(Frame);
        Assert.Equal(-4.5f, a.velocity.x, 3);
        // Two projectiles 0.05 apart, moving toward each other at 5, bounce apart within one
        // frame. Each ends at 4.5 in the reverse direction.
        Assert.Equal(4.5f, b.velocity.x, 3);

        ProjectileBounce falling = Projectile(0f, 20f, new Vector2(0.3f, 0f));
        Run(1f);
        // A slow projectile launched sideways at y 20 is near y 15 after one second, compared to
        // one place.
        Assert.Equal(15f, falling.transform.position.y, 1);
    }

    [Fact]
    public void Job12_ColourFollowsSpeedAndLightPulsesWhenIdle()
    {
        GameObject go = Inactive("Projectile");
        SpriteRenderer sprite = go.AddComponent<SpriteRenderer>();
        ProjectileBounce bounce = go.AddComponent<ProjectileBounce>();
        ProjectileColorBySpeed color = go.AddComponent<ProjectileColorBySpeed>();
        GameObject lightObject = go.AddChild("Light");
        Light2D light = lightObject.AddComponent<Light2D>();
        light.intensity = 2f;
        light.pointLightOuterRadius = 3f;
        color.lightGameObject = lightObject;
        color.startColor = new Color(0f, 0f, 1f);
        color.endColor = new Color(1f, 0f, 0f);
        // Everything is set before activation. The colour runs from blue to red, and the light
        // starts at intensity 2 and radius 3.
        go.SetActive(true);

        bounce.Launch(new Vector2(10.05f, 0f));
        Engine.RunFrame(Frame);
        Assert.Equal(0.5f, sprite.color.r, 3);
        Assert.Equal(0.5f, light.color.b, 3);
        Assert.Equal(2f, light.intensity);
        // A launch at 10.05 gives the halfway colour: 0.5 red on the sprite and 0.5 blue on the
        // light. The light keeps its intensity and radius while moving.
        Assert.Equal(3f, light.pointLightOuterRadius);

        bounce.enabled = false;
        Engine.RunFrame(Frame);
        Assert.Equal(new Color(0f, 0f, 1f), sprite.color);
        float first = light.intensity;
        Run(0.1f);
        Assert.NotEqual(first, light.intensity);
        Assert.InRange(light.intensity, 0.2f, 1.5f);
        // With the bounce component disabled, the sprite returns to the start colour and the light
        // changes within 0.1 s. Intensity stays within 0.2 to 1.5 and radius within 0.8 to 2.
        Assert.InRange(light.pointLightOuterRadius, 0.8f, 2f);

        GameObject plain = Inactive("Plain");
        Light standard = plain.AddComponent<Light>();
        standard.intensity = 4f;
        standard.range = 6f;
        ProjectileColorBySpeed plainColor = plain.AddComponent<ProjectileColorBySpeed>();
        plainColor.projectileBounce = Projectile(0f, 0f, new Vector2(10f, 0f));
        plainColor.lightGameObject = plain;
        plain.SetActive(true);
        Engine.RunFrame(Frame);
        Assert.Equal(4f, standard.intensity);
        // A standard Light on an object with no sprite keeps an intensity of 4 and a range of 6
        // while its projectile flies.
        Assert.Equal(6f, standard.range);
    }

    [Fact]
    public void Job13_SoundsByTagLoopBySpeedAndTheOnOffTags()
    {
        GameObject go = Inactive("Sound");
        go.AddComponent<AudioSource>();
        SoundPlayer player = go.AddComponent<SoundPlayer>();
        AudioClip wall = new AudioClip { name = "Wall" };
        player.soundMappings.Add(new TagSoundPair { tag = "Wall", soundClip = wall });
        player.defaultSound = new AudioClip { name = "Loop" };
        player.targetSceneName = "Level2";
        go.SetActive(true);
        AudioSource[] sources = go.GetComponents<AudioSource>();
        AudioSource oneShots = sources[0];
        // Two AudioSources exist after activation: the one the test added, used for one-shots, and
        // a second one, used for the loop.
        AudioSource loop = sources[1];

        player.PlayCollisionSound("Wall", new Vector3(2f, 1f, 0f), 25f);
        player.PlayCollisionSound("Grass", Vector3.zero, 25f);
        Assert.Equal(wall, Assert.Single(oneShots.oneShots).clip);
        Assert.Equal(0.5f, oneShots.oneShots[0].volumeScale);
        // The Wall tag plays its mapped clip. The unmapped Grass tag plays nothing, so the default
        // clip is not a one-shot fallback. A speed of 25 gives a volume scale of 0.5, and the
        // object moves to the hit point.
        Assert.Equal(new Vector3(2f, 1f, 0f), go.transform.position);

        player.UpdateLoopedSoundVolume(10f);
        // Updating the volume before the loop has started does not start it.
        Assert.False(loop.isPlaying);
        player.StartLoopedSound(10f);
        Assert.True(loop.isPlaying);
        Assert.True(loop.loop);
        Assert.Equal("Loop", loop.clip.name);
        // Starting at speed 10 loops the default clip at volume 0.2, compared to four places.
        Assert.Equal(0.2f, loop.volume, 4);
        player.UpdateLoopedSoundVolume(100f);
        // A speed of 100 gives the full volume of 1.
        Assert.Equal(1f, loop.volume);
        player.StopLoopedSound();
        Assert.False(loop.isPlaying);

        player.PlayCollisionSound("OFF", Vector3.zero, 1f);
        Assert.True(Application.QuitCalled);
        player.PlayCollisionSound("ON", Vector3.zero, 1f);
        Engine.RunFrame(Frame);
        // The OFF and ON tags act as commands: OFF quits the application, and ON loads
        // targetSceneName by the next frame.
        Assert.Equal("Level2", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void Job14_TrailDecalsInTheProjectileColourAndAManagedMaximum()
    {
        SprayTrailManager manager = Add<SprayTrailManager>("Trails");
        manager.maxTrailCount = 3;
        // The manager keeps at most three decals and fades them over 0.1 s.
        manager.fadeDuration = 0.1f;
        GameObject decal = GameObject.CreatePrefab("Decal");
        decal.AddComponent<SpriteRenderer>();
        GameObject go = Inactive("Projectile");
        ProjectileColorBySpeed color = go.AddComponent<ProjectileColorBySpeed>();
        // The trail takes its colour from the start colour of the ProjectileColorBySpeed on the
        // same object: opaque green.
        color.startColor = new Color(0f, 1f, 0f, 1f);
        SprayTrailGenerator trail = go.AddComponent<SprayTrailGenerator>();
        trail.trailDecalPrefab = decal;
        Sprite tag = new Sprite { name = "Tag" };
        trail.availableGraffitiSprites = new[] { tag };
        go.SetActive(true);
        Engine.RunFrame(Frame);
        Engine.RunFrame(Frame);
        // Two frames without movement leave no decals.
        Assert.Empty(Decals());

        for (int i = 0; i < 5; i++)
        {
            go.transform.position += new Vector3(0.5f, 0f, 0f);
            Engine.RunFrame(Frame);
        }
        // Five steps of 0.5 produce five decals, one for each step.
        Assert.Equal(5, Decals().Length);
        Assert.All(Decals(), d => Assert.Equal(tag, d.sprite));
        Assert.Equal(new Color(0f, 1f, 0f, 1f), Decals()[4].color);
        // Every decal uses the single sprite available. The fifth one in the returned array has
        // the green colour and lies within 0.1 of the projectile.
        Assert.InRange(Vector3.Distance(Decals()[4].transform.position, go.transform.position), 0f, 0.1001f);
        Run(0.2f);
        // After 0.2 s, twice the fade time, the decals over the cap are gone, leaving 3.
        Assert.Equal(3, Decals().Length);

        Engine.RunFrame(Frame);
        // Another frame keeps the count at the maximum.
        Assert.Equal(3, Decals().Length);
        manager.ClearAllTrails();
        Engine.RunFrame(Frame);
        // ClearAllTrails removes every decal by the next frame.
        Assert.Empty(Decals());
    }

    private static SpriteRenderer[] Decals()
    {
        // Copies of the prefab are named with the "(Clone)" suffix, so the prefab itself and other
        // sprites are left out.
        return Object.FindObjectsByType<SpriteRenderer>(FindObjectsSortMode.None).Where(r => r.name == "Decal(Clone)").ToArray();
    }
}
