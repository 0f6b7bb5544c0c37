/*
 * Exercises the player's movement components in a scripted scene. Each test builds a grounded
 * player with Mover from SceneTest, binds input actions whose handlers receive the started,
 * performed and canceled phases, and steps the engine in fixed 0.02-second frames. Assertions then
 * read back Rigidbody2D velocity, transform scale, Animator parameters and the speed fields.
 * Because Press and SetValue reach the handlers at once while physics only moves on RunFrame, the
 * order of input calls and frames inside a test decides what each assertion sees.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// The SceneTest constructor calls Engine.Reset and parallel test runs are turned off, so each test
/// starts from an empty scene and no engine state passes from one test to the next.
/// </summary>
public class MovementTests : SceneTest
{
    [Fact]
    public void Job02_MoveSetsVelocityAndFacingAndJumpsTwice()
    {
        PlayerMovement movement = Mover();
        Rigidbody2D body = movement.GetComponent<Rigidbody2D>();
        InputAction move = Bind("Move", movement.OnMove);
        InputAction jump = Bind("Jump", movement.OnJump);
        // One frame runs before any input so the player is processed once. Its ground check child
        // sits at y -1, the top edge of the ground box that Mover centres at -1.5 with height 1.
        Engine.RunFrame(Frame);

        move.SetValue(new Vector2(-1f, 0f));
        Engine.RunFrame(Frame);
        // An input x of -1 is expected to give -5: the walk speed of 5 times the input. The same
        // frame flips the scale to -1 and sets the Animator's Speed to 5.
        Assert.Equal(-5f, body.linearVelocity.x);
        Assert.Equal(-1f, movement.transform.localScale.x);
        Assert.Equal(5f, movement.GetComponent<Animator>().GetFloat("Speed"));
        Assert.True(movement.GetComponent<Animator>().GetBool("IsGrounded"));
        move.SetValue(Vector2.zero);
        body.linearVelocity = new Vector2(10f, 0f);
        Engine.RunFrame(Frame);
        // With no input and a velocity of 10 set directly, one 0.02 s frame is expected to remove
        // 20 × 0.02 = 0.4, leaving 9.6, compared to four decimal places.
        Assert.Equal(10f - 20f * Frame, body.linearVelocity.x, 4);

        // Press calls the jump handler at once, so the upward 15 is checked without running a
        // frame.
        jump.Press();
        Assert.Equal(15f, body.linearVelocity.y);
        // Moving the player to y 5 lifts the ground check far above the ground box, so the presses
        // that follow test jumps made in the air.
        movement.transform.position = new Vector3(0f, 5f, 0f);
        Engine.RunFrame(Frame);
        body.linearVelocity = Vector2.zero;
        jump.Release();
        // The first jump made in the air still gives 15.
        jump.Press();
        Assert.Equal(15f, body.linearVelocity.y);
        body.linearVelocity = Vector2.zero;
        jump.Release();
        // The next press leaves the vertical velocity at zero, because the air jump has been used.
        jump.Press();
        Assert.Equal(0f, body.linearVelocity.y);
    }

    [Fact]
    public void MovementRules_WallJumpLockWallSlideAndStateLocks()
    {
        PlayerMovement movement = Mover();
        Rigidbody2D body = movement.GetComponent<Rigidbody2D>();
        movement.wallCheck = movement.gameObject.AddChild("WallCheck").transform;
        movement.wallCheck.localPosition = new Vector3(0.5f, 0f, 0f);
        movement.wallLayer = 1 << GroundLayer;
        // The wall box spans x 0.5 to 1.5 and y 3 to 7. With the player at y 5, the wall check at
        // x 0.5 touches the wall's left face, while the ground check at y 4 touches nothing.
        Box("Wall", 1f, 5f, 1f, 4f, GroundLayer);
        InputAction move = Bind("Move", movement.OnMove);
        InputAction jump = Bind("Jump", movement.OnJump);
        movement.transform.position = new Vector3(0f, 5f, 0f);
        Engine.RunFrame(Frame);

        body.linearVelocity = new Vector2(0f, -10f);
        Engine.RunFrame(Frame);
        // A fall of -10 against the wall is expected to be clamped to -3 after one frame.
        Assert.Equal(-3f, body.linearVelocity.y);

        jump.Press();
        // Jumping while on the wall pushes away from it: -10 horizontally, away from the wall on
        // the right, and 15 upward.
        Assert.Equal(new Vector2(-10f, 15f), body.linearVelocity);
        move.SetValue(new Vector2(1f, 0f));
        Engine.RunFrame(Frame);
        // Right input during the frame after the wall jump leaves x at -10, so input is locked out
        // for a time after the wall jump.
        Assert.Equal(-10f, body.linearVelocity.x);
        Run(0.4f);
        // After 0.4 more seconds the right input is expected to give the walk speed of 5 again.
        Assert.Equal(5f, body.linearVelocity.x);

        PlayerState state = movement.GetComponent<PlayerState>();
        foreach (string flag in new[] { "isAttacking", "isFeinting", "isEvading" })
        {
            // Each PlayerState flag is set through reflection on a public field. While it is set,
            // one frame should zero a horizontal velocity of 3. The flag is cleared before the
            // next one, so each lock is tested alone.
            typeof(PlayerState).GetField(flag).SetValue(state, true);
            body.linearVelocity = new Vector2(3f, 0f);
            Engine.RunFrame(Frame);
            Assert.Equal(0f, body.linearVelocity.x);
            typeof(PlayerState).GetField(flag).SetValue(state, false);
        }
    }

    [Fact]
    public void Job03_SlideDrivesTheBodyThenStopsAndLeavesGrass()
    {
        PlayerMovement movement = Mover();
        SlideParticles particles = movement.gameObject.AddComponent<SlideParticles>();
        GameObject grass = GameObject.CreatePrefab("Grass");
        ParticleSystem system = grass.AddComponent<ParticleSystem>();
        system.main.duration = 0.2f;
        system.main.startLifetime = new ParticleSystem.MinMaxCurve(0.1f);
        // The grass particle system lasts 0.2 s and its particles live for 0.1 s. The slide is
        // expected to place a playing copy of it in the scene.
        particles.grassParticles = system;
        movement.slideParticles = particles;
        InputAction slide = Bind("Slide", movement.OnSlide);
        Rigidbody2D body = movement.GetComponent<Rigidbody2D>();
        Engine.RunFrame(Frame);

        slide.Press();
        Assert.True(movement.GetComponent<PlayerState>().isSliding);
        ParticleSystem copy = Object.FindFirstObjectByType<ParticleSystem>();
        Assert.True(copy.isPlaying);
        // The copy is expected 0.2 above the player's origin as soon as the slide starts.
        Assert.Equal(new Vector3(0f, 0.2f, 0f), copy.transform.position);
        Run(0.2f);
        // Partway through the slide, at 0.2 s, the body is driven at 10 horizontally.
        Assert.Equal(10f, body.linearVelocity.x);
        Run(0.2f);
        // Assert.False on a UnityEngine.Object uses Unity's destroyed-object check, so by 0.4 s
        // the particle copy is expected to be destroyed.
        Assert.False(copy);
        Run(0.2f);
        Assert.False(movement.GetComponent<PlayerState>().isSliding);
        // By 0.6 s the slide has ended: isSliding is cleared and the horizontal velocity is back
        // to zero.
        Assert.Equal(0f, body.linearVelocity.x);
    }

    [Fact]
    public void SpeedRules_DebuffsBoostsAndResets()
    {
        PlayerMovement movement = Mover();
        movement.SetSpeedDebuff(2f);
        movement.SetSpeedDebuff(1f);
        // A second debuff replaces the first, leaving 1. After two removals the walk speed is back
        // to its base of 5.
        Assert.Equal(1f, movement.walkSpeed);
        movement.RemoveSpeedDebuff();
        movement.RemoveSpeedDebuff();
        Assert.Equal(5f, movement.walkSpeed);

        movement.SetSpeedDebuff(8f);
        // A debuff of 8, above the base of 5, does not raise the walk speed.
        Assert.Equal(5f, movement.walkSpeed);
        movement.SetWalkSpeed(1.5f);
        movement.RemoveSpeedDebuff();
        // SetWalkSpeed during a debuff changes the value that the removal restores: the result is
        // 1.5, not 5.
        Assert.Equal(1.5f, movement.walkSpeed);

        movement.walkSpeed = 9.5f;
        movement.PermanentlyIncreaseWalkSpeed(3f);
        // Starting from 9.5, a permanent increase of 3 stops at 10.
        Assert.Equal(10f, movement.walkSpeed);
        movement.ResetSpeed();
        Assert.Equal(5f, movement.walkSpeed);
        movement.SetSpeedDebuff(2.5f);
        movement.PermanentlyIncreaseWalkSpeed(1f);
        // A boost of 1 during a 2.5 debuff leaves the current speed at 2.5 but raises the restored
        // value: removing the debuff gives 5 + 1 = 6.
        Assert.Equal(2.5f, movement.walkSpeed);
        movement.RemoveSpeedDebuff();
        Assert.Equal(6f, movement.walkSpeed);

        movement.SetJumpForceDebuff(10f);
        Assert.Equal(10f, movement.jumpForce);
        movement.SetJumpForceDebuff(12f);
        // A later jump force debuff replaces an earlier one even when it is higher: 10 followed by
        // 12 gives 12. Two removals then restore the base of 15.
        Assert.Equal(12f, movement.jumpForce);
        movement.RemoveJumpForceDebuff();
        movement.RemoveJumpForceDebuff();
        Assert.Equal(15f, movement.jumpForce);
    }

    [Fact]
    public void Job21_HazardZoneSlowsOncePerPlayerAndRestoresOnLeave()
    {
        PlayerMovement movement = Mover();
        BoxCollider2D zone = Box("Hazard", 0f, 0f, 4f, 4f);
        zone.isTrigger = true;
        zone.gameObject.AddComponent<HazardZone>();
        Collider2D player = movement.GetComponent<Collider2D>();
        Engine.RunFrame(Frame);

        zone.gameObject.SendMessage("OnTriggerEnter2D", player);
        // The second enter for the same collider checks that the slow applies only once per
        // player: walk speed is 2 and jump force is 7.5, half of 15.
        zone.gameObject.SendMessage("OnTriggerEnter2D", player);
        Assert.Equal(2f, movement.walkSpeed);
        Assert.Equal(7.5f, movement.jumpForce);
        Run(0.5f);
        zone.gameObject.SendMessage("OnTriggerExit2D", player);
        Assert.Equal(5f, movement.walkSpeed);
        // Leaving after half a second inside restores both values.
        Assert.Equal(15f, movement.jumpForce);
        zone.gameObject.SendMessage("OnTriggerEnter2D", player);
        // Entering again after leaving applies the slow again.
        Assert.Equal(2f, movement.walkSpeed);
    }

    [Fact]
    public void Job23_SlopeLocksIntoASlidePushesDownhillAndBoostsOncePerStay()
    {
        PlayerMovement movement = Mover();
        Rigidbody2D body = movement.GetComponent<Rigidbody2D>();
        BoxCollider2D slope = Box("Slope", 0f, -1f, 4f, 1f);
        SlidingPlatform platform = slope.gameObject.AddComponent<SlidingPlatform>();
        // The slope box lies under the player, and its target mask selects the player's layer 3.
        platform.targetLayer = 1 << PlayerLayer;
        InputAction move = Bind("Move", movement.OnMove);
        Engine.RunFrame(Frame);
        // The contact normal is a unit vector tilted 30 degrees from straight up toward +x, so
        // downhill runs to the right. The same Collision2D is reused for every stay message.
        Collision2D onSlope = new Collision2D(movement.GetComponent<Collider2D>(), new Vector2(0.5f, 0.8660254f));

        move.SetValue(new Vector2(-1f, 0f));
        for (int i = 0; i < 30; i++)
        {
            slope.gameObject.SendMessage("OnCollisionStay2D", onSlope);
            Engine.RunFrame(Frame);
        }
        // Holding left against the slope for 30 frames (0.6 s) fires the Slide trigger and moves
        // the body down and to the right, so the slope overrides the input.
        Assert.True(movement.GetComponent<Animator>().GetTrigger("Slide"));
        Assert.True(body.linearVelocity.x > 0f);
        Assert.True(body.linearVelocity.y < 0f);
        Assert.Equal(5f, movement.walkSpeed);
        for (int i = 0; i < 60; i++)
        {
            slope.gameObject.SendMessage("OnCollisionStay2D", onSlope);
            Engine.RunFrame(Frame);
        }
        // After 60 more frames, 1.8 s on the slope in total, walk speed has risen once, to 6.
        Assert.Equal(6f, movement.walkSpeed);

        slope.gameObject.SendMessage("OnCollisionExit2D", onSlope);
        Assert.Equal(0f, body.linearVelocity.x);
        Engine.RunFrame(Frame);
        // Exit zeroes the horizontal velocity at once. The next frame walks left at the boosted
        // speed of 6.
        Assert.Equal(-6f, body.linearVelocity.x);
        for (int i = 0; i < 52; i++)
        {
            slope.gameObject.SendMessage("OnCollisionStay2D", onSlope);
            Engine.RunFrame(Frame);
        }
        // A new stay of 52 frames (1.04 s) gives a second boost, to 7, so the boost is granted
        // again for each stay after an exit.
        Assert.Equal(7f, movement.walkSpeed);

        foreach (Vector2 flat in new[] { Vector2.up, new Vector2(0f, -1f) })
        {
            slope.gameObject.SendMessage("OnCollisionStay2D", new Collision2D(movement.GetComponent<Collider2D>(), flat));
            Engine.RunFrame(Frame);
            // Normals pointing straight up or straight down do not push the player: with left
            // still held, the player walks at -7.
            Assert.Equal(-7f, body.linearVelocity.x);
        }
    }

    [Fact]
    public void Job27_PlayerFacesTheOpponentExceptWhileEvading()
    {
        GameObject opponent = new GameObject("Opponent");
        GameObject go = Inactive("Player", 0f);
        go.AddComponent<Animator>();
        PlayerState state = go.AddComponent<PlayerState>();
        go.AddComponent<PlayerController>().opponentGO = opponent;
        go.transform.localScale = new Vector3(2f, 1f, 1f);
        // The fields are filled while the object is inactive, so they are in place before Awake. A
        // scale x of 2 checks that facing flips the sign and keeps the size.
        go.SetActive(true);

        opponent.transform.position = new Vector3(-3f, 0f, 0f);
        Engine.RunFrame(Frame);
        // With the opponent at x -3, to the left, the scale becomes -2.
        Assert.Equal(-2f, go.transform.localScale.x);
        state.isEvading = true;
        opponent.transform.position = new Vector3(3f, 0f, 0f);
        Engine.RunFrame(Frame);
        // While evading, the facing is kept even though the opponent has moved to the right.
        Assert.Equal(-2f, go.transform.localScale.x);
        state.isEvading = false;
        Engine.RunFrame(Frame);
        // Once evading ends, the next frame turns the player toward the opponent on the right.
        Assert.Equal(2f, go.transform.localScale.x);
    }

    [Fact]
    public void Job28_EffectAlphaFollowsWalkSpeedBetweenTheThresholds()
    {
        PlayerMovement movement = Mover();
        GameObject go = Inactive("Speed effect");
        SpriteRenderer sprite = go.AddComponent<SpriteRenderer>();
        go.AddComponent<SpeedVFXController>().playerScript = movement;
        go.SetActive(true);
        movement.walkSpeed = 7.5f;
        Engine.RunFrame(Frame);
        // A walk speed of 7.5 is expected to give an alpha of 0.5, compared to four places.
        Assert.Equal(0.5f, sprite.color.a, 4);
        movement.walkSpeed = 12f;
        Engine.RunFrame(Frame);
        // At 12, the alpha is full at 1.
        Assert.Equal(1f, sprite.color.a);
    }
}
