/*
 * Tests the fighting components: attack and feint flags, sword hits with a cooldown, sword
 * clashes, damage and its side effects, health rules, blocking, and two fighter controllers (one
 * on the Input System, one on prefixed legacy axes), plus a key-driven attack trigger. Tests build
 * fighters with the Fighter, Inactive and JoinedPlayer helpers, drive them through bound input
 * actions, sent messages and timed runs, then check health, flags, velocities, layers and animator
 * triggers. Health starts at 20 and is capped at 30 in these tests.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

public class CombatTests : SceneTest
{
    [Fact]
    public void Job04_AttackAndFeintSetFlagsUntilEndAttack()
    {
        HealthSystem fighter = Fighter("P1", 0f);
        PlayerCombat combat = fighter.GetComponent<PlayerCombat>();
        PlayerState state = fighter.GetComponent<PlayerState>();
        Animator animator = fighter.GetComponent<Animator>();
        Rigidbody2D body = fighter.GetComponent<Rigidbody2D>();
        InputAction attack = Bind("Attack", combat.Attack);
        InputAction attackDown = Bind("AttackDown", combat.AttackDown);
        InputAction feintDown = Bind("FeintDown", combat.FeintDown);
        // A velocity is set first so the attack can be seen to cancel only the horizontal part.
        body.linearVelocity = new Vector2(4f, -1f);

        attack.Press();
        Assert.True(state.isAttacking);
        Assert.True(animator.GetTrigger("Attack"));
        Assert.Equal(new Vector2(0f, -1f), body.linearVelocity);

        // AttackDown is ignored while an attack is running. It fires only after EndAttack clears
        // the attacking state.
        attackDown.Press();
        Assert.False(animator.GetTrigger("AttackDown"));
        combat.EndAttack();
        attackDown.Press();
        Assert.True(animator.GetTrigger("AttackDown"));

        combat.EndAttack();
        feintDown.Press();
        Assert.True(state.isFeinting);
        Assert.True(animator.GetTrigger("FeintDown"));

        // The sword collider stays off until the animation-style EnableCollider message arrives.
        // ForceStopCombat turns it off again and also clears the feint flag.
        BoxCollider2D sword = fighter.transform.Find("Sword").GetComponent<BoxCollider2D>();
        Assert.False(sword.enabled);
        fighter.gameObject.SendMessage("EnableCollider");
        Assert.True(sword.enabled);
        combat.ForceStopCombat();
        Assert.False(sword.enabled);
        Assert.False(state.isFeinting);
    }

    [Fact]
    public void Job05_SwordHitMovesHealthOncePerCooldownAndClashStunsBoth()
    {
        HealthSystem p1 = Fighter("P1", -1f);
        HealthSystem p2 = Fighter("P2", 1f);
        Pair(p1, p2);
        GameObject sword1 = p1.transform.Find("Sword").gameObject;
        GameObject sword2 = p2.transform.Find("Sword").gameObject;
        Engine.RunFrame(Frame);

        // A sword hit takes p2 from 20 to 19 and raises p1 to 22. A second hit inside the cooldown
        // changes neither value.
        sword1.SendMessage("OnTriggerEnter2D", p2.GetComponent<BoxCollider2D>());
        Assert.Equal(19, p2.currentHealth);
        Assert.Equal(22, p1.currentHealth);
        sword1.SendMessage("OnTriggerEnter2D", p2.GetComponent<BoxCollider2D>());
        Assert.Equal(19, p2.currentHealth);
        Assert.Equal(22, p1.currentHealth);

        foreach (HealthSystem p in new[] { p1, p2 })
        {
            GameObject go = p.gameObject;
            go.SetActive(false);
            // Each fighter is deactivated before TestPlayerControl is added, so groundCheck is
            // assigned before the control is enabled.
            go.AddComponent<TestPlayerControl>().groundCheck = go.transform;
            go.SetActive(true);
            p.GetComponent<PlayerState>().isAttacking = true;
        }
        Engine.RunFrame(Frame);
        // A sword touching the other sword is a clash. Both attacks stop, both fighters are pushed
        // apart at (∓6, 2), and the Clash trigger is set.
        sword1.SendMessage("OnTriggerEnter2D", sword2.GetComponent<BoxCollider2D>());
        Assert.False(p1.GetComponent<PlayerState>().isAttacking);
        Assert.False(p2.GetComponent<PlayerState>().isAttacking);
        Assert.Equal(new Vector2(-6f, 2f), p1.GetComponent<Rigidbody2D>().linearVelocity);
        Assert.Equal(new Vector2(6f, 2f), p2.GetComponent<Rigidbody2D>().linearVelocity);
        Assert.True(p1.GetComponent<Animator>().GetTrigger("Clash"));

        // The stun holds the knockback velocity at 0.2 s. By 0.4 s the horizontal velocity is
        // cleared and Idle is triggered.
        Run(0.2f);
        Assert.Equal(new Vector2(-6f, 2f), p1.GetComponent<Rigidbody2D>().linearVelocity);
        Run(0.2f);
        Assert.Equal(0f, p1.GetComponent<Rigidbody2D>().linearVelocity.x);
        Assert.True(p1.GetComponent<Animator>().GetTrigger("Idle"));
    }

    /// <summary>
    /// Builds a player prefab and spawns it through PlayerInput paired with a new gamepad, so
    /// rumble can be read from that pad. speedAfterHit = 2 lets the test see the walk speed drop
    /// after a hit.
    /// </summary>
    private static HealthSystem JoinedPlayer(out Gamepad pad)
    {
        GameObject prefab = GameObject.CreatePrefab("Player");
        prefab.AddComponent<PlayerInput>().actions = new InputActionAsset("Attack");
        prefab.AddComponent<Rigidbody2D>();
        prefab.AddComponent<Animator>();
        prefab.AddComponent<PlayerState>();
        PlayerMovement movement = prefab.AddComponent<PlayerMovement>();
        movement.groundCheck = prefab.transform;
        HealthSystem health = prefab.AddComponent<HealthSystem>();
        health.speedAfterHit = 2f;
        pad = InputSystem.AddDevice<Gamepad>();
        return PlayerInput.Instantiate(prefab, pairWithDevice: pad).GetComponent<HealthSystem>();
    }

    [Fact]
    public void Job06_DamageHitsHealsOpponentShakesRumblesAndDeathEndsInMenu()
    {
        CameraFollow2D camera = Add<CameraFollow2D>("Camera");
        HealthSystem player = JoinedPlayer(out Gamepad pad);
        HealthSystem opponent = Add<HealthSystem>("Opponent");
        GameObject gameOver = new GameObject("Game Over");
        gameOver.SetActive(false);
        player.gameOverUI = gameOver;
        player.opponent = opponent;
        Engine.RunFrame(Frame);

        // A hit of 3 from the right takes health 20 to 17 and the opponent 20 to 23. It moves the
        // player to layer 8, sets walkSpeed to 2, and sets the camera shake to 0.09, the low motor
        // to 0.045 and the high motor to 0.09. It also knocks the player back at (-8, 2), away
        // from the hit direction.
        player.ModifyHealth(-3, Vector2.right);
        Assert.Equal(17, player.currentHealth);
        Assert.Equal(23, opponent.currentHealth);
        Assert.Equal(8, player.gameObject.layer);
        Assert.True(player.GetComponent<Animator>().GetTrigger("Hit"));
        Assert.Equal(2f, player.GetComponent<PlayerMovement>().walkSpeed);
        Assert.Equal(0.3f * 0.3f, camera.shakeMagnitude, 4);
        Assert.Equal(0.3f * 0.15f, pad.lowFrequencyMotorSpeed, 4);
        Assert.Equal(0.6f * 0.15f, pad.highFrequencyMotorSpeed, 4);
        Assert.Equal(new Vector2(-8f, 2f), player.GetComponent<Rigidbody2D>().linearVelocity);

        // By 0.6 s the temporary layer is back to 0 and rumble has stopped.
        Run(0.6f);
        Assert.Equal(0, player.gameObject.layer);
        Assert.Equal(0f, pad.lowFrequencyMotorSpeed);

        player.GetComponent<PlayerState>().isAttacking = true;
        // Damage past zero clamps health at 0. Death sets Die, disables the player's input and
        // clears the attack flag. The game-over object does not appear at once, shows by 1.1 s,
        // and the Menu scene is loaded 3 s after that.
        player.ModifyHealth(-30);
        Assert.Equal(0, player.currentHealth);
        Assert.True(player.GetComponent<Animator>().GetTrigger("Die"));
        Assert.False(player.GetComponent<PlayerInput>().enabled);
        Assert.False(player.GetComponent<PlayerState>().isAttacking);
        Assert.False(gameOver.activeSelf);
        Run(1.1f);
        Assert.True(gameOver.activeSelf);
        Run(3f);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void HealthRules_ClampInvulnerabilityWindowAndSingleDeath()
    {
        HealthSystem health = Add<HealthSystem>("Player");
        HealthSystem opponent = Add<HealthSystem>("Opponent");
        health.opponent = opponent;
        int changes = 0;
        int lastChange = 0;
        health.OnHealthChanged += (current, max, change) => { changes++; lastChange = change; };

        // Healing 50 from 20 clamps at 30. Healing at full health raises no change event, so the
        // count stays 1.
        health.ModifyHealth(50);
        Assert.Equal(30, health.currentHealth);
        health.ModifyHealth(5);
        Assert.Equal(1, changes);

        // The second hit lands inside the invulnerability window and is dropped. Health ends at
        // 28, and the opponent gains only the first 2.
        health.ModifyHealth(-2);
        health.ModifyHealth(-2);
        Assert.Equal(28, health.currentHealth);
        Assert.Equal(22, opponent.currentHealth);
        Run(0.52f);
        // After 0.52 s the window is over. The event reports the requested -40, not the clamped
        // -28, and the opponent's gain is capped at 30.
        health.ModifyHealth(-40);
        Assert.Equal(0, health.currentHealth);
        Assert.Equal(-40, lastChange);
        Assert.Equal(30, opponent.currentHealth);

        Run(0.52f);
        // Once dead, healing has no effect.
        health.ModifyHealth(10);
        Assert.Equal(0, health.currentHealth);
    }

    [Fact]
    public void Job07_BlockCatchesALiveSwordOnly()
    {
        HealthSystem attacker = Fighter("Attacker", -1f);
        GameObject defender = Inactive("Defender", 1f);
        PlayerState defenderState = defender.AddComponent<PlayerState>();
        defender.AddComponent<Animator>();
        BoxCollider2D blockCollider = defender.AddChild("Block").AddComponent<BoxCollider2D>();
        PlayerBlock block = defender.AddComponent<PlayerBlock>();
        block.blockCollider = blockCollider;
        defender.SetActive(true);
        InputAction blockAction = Bind("Block", block.Block);
        Assert.False(blockCollider.enabled);

        defenderState.isAttacking = true;
        // Block is refused while attacking. The action is released before it is pressed again, so
        // the second press is a fresh one.
        blockAction.Press();
        Assert.False(defenderState.isBlocking);
        defenderState.isAttacking = false;
        blockAction.Release();
        blockAction.Press();
        Assert.True(defenderState.isBlocking);
        Assert.True(blockCollider.enabled);

        GameObject sword = attacker.transform.Find("Sword").gameObject;
        PlayerState attackerState = attacker.GetComponent<PlayerState>();
        attackerState.isAttacking = true;
        // Without an active sparkle, a sword touching the block leaves the attack running.
        defender.SendMessage("OnTriggerEnter2D", sword.GetComponent<BoxCollider2D>());
        Assert.True(attackerState.isAttacking);

        // With the sparkle active, the block stops the attack and sets the attacker's Slide
        // trigger. The sparkle turns off again within 0.3 s, after which the sword no longer gets
        // caught.
        sword.SendMessage("TriggerSparkle");
        Assert.True(sword.transform.Find("Sparkle").gameObject.activeSelf);
        defender.SendMessage("OnTriggerEnter2D", sword.GetComponent<BoxCollider2D>());
        Assert.False(attackerState.isAttacking);
        Assert.True(attacker.GetComponent<Animator>().GetTrigger("Slide"));

        attackerState.isAttacking = true;
        Run(0.3f);
        Assert.False(sword.transform.Find("Sparkle").gameObject.activeSelf);
        defender.SendMessage("OnTriggerEnter2D", sword.GetComponent<BoxCollider2D>());
        Assert.True(attackerState.isAttacking);

        // EndBlock clears the blocking flag and disables the block collider.
        defender.SendMessage("EndBlock");
        Assert.False(defenderState.isBlocking);
        Assert.False(blockCollider.enabled);
    }

    [Fact]
    public void Job29_InputSystemFighterMovesAttacksEvadesSlidesAndResets()
    {
        // The ground box sits just below the groundCheck children at y = -1, so both fighters
        // count as grounded.
        Box("Ground", 0f, -1.5f, 20f, 1f, GroundLayer);
        TestPlayerControl[] fighters = new TestPlayerControl[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject go = Inactive("Fighter" + i, i == 0 ? -2f : 2f);
            // The two fighters sit on adjacent layers so that evading can be seen as an ignored
            // collision between PlayerLayer and PlayerLayer + 1.
            go.layer = i == 0 ? PlayerLayer : PlayerLayer + 1;
            go.AddComponent<Rigidbody2D>();
            go.AddComponent<Animator>();
            go.AddComponent<BoxCollider2D>();
            fighters[i] = go.AddComponent<TestPlayerControl>();
            fighters[i].groundCheck = go.AddChild("GroundCheck").transform;
            fighters[i].groundCheck.localPosition = new Vector3(0f, -1f, 0f);
            fighters[i].groundLayer = 1 << GroundLayer;
        }
        GameObject grass = fighters[0].gameObject.AddChild("Grass");
        fighters[0].slideGrassEffect = grass.AddComponent<ParticleSystem>();
        fighters[0].targetToIgnore = fighters[1].gameObject;
        fighters[1].targetToIgnore = fighters[0].gameObject;
        fighters[0].gameObject.SetActive(true);
        fighters[1].gameObject.SetActive(true);
        TestPlayerControl f = fighters[0];
        Rigidbody2D body = f.GetComponent<Rigidbody2D>();
        Animator animator = f.GetComponent<Animator>();
        InputAction move = Bind("Move", f.Move);
        InputAction attack = Bind("Attack", f.Attack);
        InputAction evade = Bind("Evade", f.Evade);
        InputAction slide = Bind("Slide", f.Slide);
        Engine.RunFrame(Frame);
        Assert.Equal(1f, f.transform.localScale.x);

        move.SetValue(new Vector2(1f, 0f));
        Engine.RunFrame(Frame);
        // A full right input gives a walk speed of 5.
        Assert.Equal(5f, body.linearVelocity.x);
        move.SetValue(Vector2.zero);

        // A slide doubles the speed to 10 and plays the grass particles, which stop within 0.6 s.
        slide.Press();
        Assert.True(grass.GetComponent<ParticleSystem>().isPlaying);
        Assert.Equal(10f, body.linearVelocity.x);
        Run(0.6f);
        Assert.False(grass.GetComponent<ParticleSystem>().isPlaying);

        // In the knockback state the Clash trigger is set and movement input is ignored, so
        // velocity stays 0. Leaving the state lets the same input move the fighter at 5 again.
        f.SetKnockbackState(true);
        Assert.True(animator.GetTrigger("Clash"));
        move.SetValue(new Vector2(1f, 0f));
        Run(0.3f);
        Assert.Equal(0f, body.linearVelocity.x);
        f.SetKnockbackState(false);
        Engine.RunFrame(Frame);
        Assert.Equal(5f, body.linearVelocity.x);
        move.SetValue(Vector2.zero);

        // Evade ignores collisions between the two player layers, and within 0.7 s they collide
        // again. An evade made while the opponent attacks sets SuccessfulEvade.
        evade.Press();
        Assert.True(Physics2D.GetIgnoreLayerCollision(PlayerLayer, PlayerLayer + 1));
        Run(0.7f);
        Assert.False(Physics2D.GetIgnoreLayerCollision(PlayerLayer, PlayerLayer + 1));
        evade.Release();
        evade.Press();
        Bind("Attack", fighters[1].Attack).Press();
        Engine.RunFrame(Frame);
        Assert.True(animator.GetTrigger("SuccessfulEvade"));

        // An attack right after the successful evade is refused. After 1.6 s a fresh press attacks
        // and stops horizontal movement.
        attack.Press();
        Assert.False(animator.GetTrigger("Attack"));
        Run(1.6f);
        Assert.False(Physics2D.GetIgnoreLayerCollision(PlayerLayer, PlayerLayer + 1));
        attack.Release();
        attack.Press();
        Assert.True(animator.GetTrigger("Attack"));
        Engine.RunFrame(Frame);
        Assert.Equal(0f, body.linearVelocity.x);
    }

    [Fact]
    public void Job30_LegacyInputFighterReadsItsPrefixedAxesAndButtons()
    {
        Box("Ground", 0f, -1.5f, 20f, 1f, GroundLayer);
        GameObject target = new GameObject("Opponent");
        target.transform.position = new Vector3(-3f, 0f, 0f);
        GameObject go = Inactive("Fighter");
        go.AddComponent<Rigidbody2D>();
        Animator animator = go.AddComponent<Animator>();
        ControllerPlayerControl control = go.AddComponent<ControllerPlayerControl>();
        control.inputType = ControllerPlayerControl.PlayerInputType.Gamepad2;
        control.groundCheck = go.AddChild("GroundCheck").transform;
        control.groundCheck.localPosition = new Vector3(0f, -1f, 0f);
        control.groundLayer = 1 << GroundLayer;
        control.opponent = target.transform;
        control.targetToIgnore = target;
        go.SetActive(true);
        Rigidbody2D body = go.GetComponent<Rigidbody2D>();

        // The unprefixed Horizontal axis is ignored for Gamepad2, which reads only the Joystick2
        // axes. Input -1 with a jump gives (-5, 15), and the scale x of -1 faces the opponent at x
        // = -3.
        Input.SetAxis("Horizontal", 1f);
        Input.SetAxis("Joystick2Horizontal", -1f);
        Input.PressButton("Joystick2Jump");
        Engine.RunFrame(Frame);
        Assert.Equal(new Vector2(-5f, 15f), body.linearVelocity);
        Assert.Equal(-1f, go.transform.localScale.x);

        // Evade puts both this fighter and the target on the Evade layer. EndEvade returns both to
        // layer 0, even when the target was already on Evade beforehand.
        Input.PressButton("Joystick2Evade");
        Engine.RunFrame(Frame);
        Assert.Equal(LayerMask.NameToLayer("Evade"), go.layer);
        Assert.Equal(LayerMask.NameToLayer("Evade"), target.layer);
        go.SendMessage("EndEvade");
        Assert.Equal(0, go.layer);
        Assert.Equal(0, target.layer);
        target.layer = LayerMask.NameToLayer("Evade");
        Input.PressButton("Joystick2Evade");
        Engine.RunFrame(Frame);
        go.SendMessage("EndEvade");
        Assert.Equal(0, target.layer);

        // Unprefixed Fire1 does nothing. Joystick2Fire1 sets Attack and zeroes horizontal
        // velocity.
        Input.PressButton("Fire1");
        Engine.RunFrame(Frame);
        Assert.False(animator.GetTrigger("Attack"));
        Input.PressButton("Joystick2Fire1");
        Engine.RunFrame(Frame);
        Assert.True(animator.GetTrigger("Attack"));
        Assert.Equal(0f, body.linearVelocity.x);
    }

    [Fact]
    public void Job31_KeyESetsTheAttackTrigger()
    {
        Animator animator = Add<Animator>("Player");
        animator.gameObject.AddComponent<Attack>();
        Engine.RunFrame(Frame);
        // The trigger name is lowercase "attack", and it stays unset until E is pressed.
        Assert.False(animator.GetTrigger("attack"));
        Input.PressKey(KeyCode.E);
        Engine.RunFrame(Frame);
        Assert.True(animator.GetTrigger("attack"));
    }
}
