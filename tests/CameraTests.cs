/*
 * Tests the camera-side components: the HP bar's animator parameter and fade, items pinned to view
 * edges, the follow camera's size, drift and shake, view-based culling, walls on the view edges, a
 * raycast-gated sprite mask, and scripts that disable themselves when a required part is absent.
 * Each test builds its objects, advances frames with Engine.RunFrame or Run, then asserts
 * positions, sizes or flags. Many expected numbers come from an orthographic view whose
 * half-height is 5 at aspect 2, which makes the view 20 by 10 world units.
 */
using UnityEngine;
using Xunit;

public class CameraTests : SceneTest
{
    /// <summary>
    /// Builds an orthographic camera tagged MainCamera at z = -10 with its aspect fixed at 2. With
    /// the aspect fixed, the view's width is always twice its height, so the edge and size
    /// assertions below are exact numbers.
    /// </summary>
    private static Camera MainCamera(float x, float y)
    {
        GameObject go = new GameObject("Main Camera");
        go.tag = "MainCamera";
        go.transform.position = new Vector3(x, y, -10f);
        Camera camera = go.AddComponent<Camera>();
        camera.orthographic = true;
        camera.aspect = 2f;
        return camera;
    }

    [Fact]
    public void Job15_HpParameterFollowsHealthAndTheBarFades()
    {
        HealthSystem health = Add<HealthSystem>("Player");
        // The bar is created inactive and switched on only after playerHealth is assigned, so the
        // controller already has its health source when it is enabled.
        GameObject bar = Inactive("HP Bar");
        SpriteRenderer sprite = bar.AddComponent<SpriteRenderer>();
        Animator animator = bar.AddComponent<Animator>();
        HPBarAnimatorController controller = bar.AddComponent<HPBarAnimatorController>();
        controller.playerHealth = health;
        bar.SetActive(true);
        Engine.RunFrame(Frame);
        // The HP parameter shows the starting health of 20 before any change is made.
        Assert.Equal(20, animator.GetInteger("HP"));

        health.ModifyHealth(-2);
        Assert.Equal(18, animator.GetInteger("HP"));
        // The bar is still fully opaque 1.9 s after the change. By 3.1 s, after the further 1.2 s,
        // its alpha has faded to about 0 (checked to 2 decimals).
        Run(1.9f);
        Assert.Equal(1f, sprite.color.a);
        Run(1.2f);
        Assert.Equal(0f, sprite.color.a, 2);
        // Any later health change, here +3 taking 18 to 21, updates the parameter and resets the
        // alpha to fully visible.
        health.ModifyHealth(3);
        Assert.Equal(21, animator.GetInteger("HP"));
        Assert.Equal(1f, sprite.color.a);
    }

    [Fact]
    public void Job16_ItemsArePinnedToTheViewEdgeByTheirMargins()
    {
        Camera camera = MainCamera(2f, 3f);
        HPBarFollowCamera follow = camera.gameObject.AddComponent<HPBarFollowCamera>();
        Transform left = new GameObject("Left").transform;
        // Left's starting z of 4 must survive the pinning because keepTargetZ is left at its
        // default. Right instead opts out and takes z = -1.
        left.position = new Vector3(0f, 0f, 4f);
        Transform right = new GameObject("Right").transform;
        follow.items.Add(new HPBarFollowCamera.Item { target = left, anchor = HPBarFollowCamera.Anchor.TopLeft, margin = new Vector2(1f, 0.5f) });
        follow.items.Add(new HPBarFollowCamera.Item { target = right, anchor = HPBarFollowCamera.Anchor.BottomRight, margin = new Vector2(1f, 0.5f), keepTargetZ = false, z = -1f });
        Engine.RunFrame(Frame);
        // Camera at (2, 3) with half-width 10 and half-height 5. Top-left is (-8, 8), and the
        // margin (1, 0.5) moves it inward to (-7, 7.5). Bottom-right is (12, -2), and moving
        // inward gives (11, -1.5).
        Assert.Equal(new Vector3(-7f, 7.5f, 4f), left.position);
        Assert.Equal(new Vector3(11f, -1.5f, -1f), right.position);
    }

    [Fact]
    public void Job17_CameraTakesItsSizeDriftsAndJoltsWhileShaking()
    {
        Camera camera = MainCamera(1f, 2f);
        CameraFollow2D follow = camera.gameObject.AddComponent<CameraFollow2D>();
        follow.cameraSize = 7f;
        Engine.RunFrame(Frame);
        // The first frame copies cameraSize into the camera's orthographic size.
        Assert.Equal(7f, camera.orthographicSize);
        Vector3 start = new Vector3(1f, 2f, -10f);
        Vector3 first = camera.transform.position;
        // For 50 frames the idle drift must stay within ±0.02 on x and ±0.025 on y of the start.
        // The check after the loop confirms that the camera did move.
        for (int i = 0; i < 50; i++)
        {
            Engine.RunFrame(Frame);
            Assert.InRange(camera.transform.position.x - start.x, -0.02f, 0.02f);
            Assert.InRange(camera.transform.position.y - start.y, -0.025f, 0.025f);
        }
        Assert.NotEqual(first, camera.transform.position);

        follow.Shake();
        Engine.RunFrame(Frame);
        // One frame after Shake() the camera sits about 0.3 units (±0.04) from its rest point.
        // After 0.3 s it is back within 0.04.
        Assert.InRange(Vector3.Distance(camera.transform.position, start), 0.3f - 0.04f, 0.3f + 0.04f);
        Run(0.3f);
        Assert.InRange(Vector3.Distance(camera.transform.position, start), 0f, 0.04f);
    }

    [Fact]
    public void ShakeRule_RestartedShakeKeepsTheBaseStrength()
    {
        CameraFollow2D follow = Add<CameraFollow2D>("Camera");
        Engine.RunFrame(Frame);
        follow.Shake(0.1f);
        Engine.RunFrame(Frame);
        // A second Shake call while the first is still running leaves the magnitude at 0.15, not
        // 0.5. Once 0.3 s have passed the magnitude reads 0.3, as the assertions below pin down.
        follow.Shake(0.5f);
        Assert.Equal(0.15f, follow.shakeMagnitude, 5);
        Run(0.3f);
        Assert.Equal(0.3f, follow.shakeMagnitude, 5);
    }

    [Fact]
    public void Job18_CullingSwitchesObjectsByTheView()
    {
        Camera camera = MainCamera(0f, 0f);
        BoxCollider2D inView = Box("In view", 1f, 1f, 1f, 1f);
        inView.gameObject.AddComponent<CullableObjectMarker>();
        BoxCollider2D outside = Box("Outside", 50f, 0f, 1f, 1f);
        outside.gameObject.AddComponent<CullableObjectMarker>();
        // This box has no CullableObjectMarker, so the trigger must never switch it.
        BoxCollider2D other = Box("Not cullable", 60f, 0f, 1f, 1f);
        CameraCullingTrigger trigger = camera.gameObject.AddComponent<CameraCullingTrigger>();
        Engine.RunFrame(Frame);

        BoxCollider2D view = camera.GetComponent<BoxCollider2D>();
        Assert.True(view.isTrigger);
        // The trigger box matches the view: 2 × 5 × aspect 2 = 20 wide and 2 × 5 = 10 high.
        // Objects outside it are deactivated on the first frame.
        Assert.Equal(new Vector2(20f, 10f), view.size);
        Assert.True(inView.gameObject.activeSelf);
        Assert.False(outside.gameObject.activeSelf);

        // Trigger messages are sent directly: entering the view reactivates a marked object and
        // exiting deactivates it again.
        camera.gameObject.SendMessage("OnTriggerEnter2D", outside);
        Assert.True(outside.gameObject.activeSelf);
        camera.gameObject.SendMessage("OnTriggerExit2D", outside);
        Assert.False(outside.gameObject.activeSelf);
        // An exit from an unmarked collider changes nothing.
        camera.gameObject.SendMessage("OnTriggerExit2D", other);
        Assert.True(other.gameObject.activeSelf);
        // After the camera moves to x = 50, the object at x = 50 falls inside the view and is
        // active again.
        camera.transform.position = new Vector3(50f, 0f, -10f);
        Engine.RunFrame(Frame);
        Assert.True(outside.gameObject.activeSelf);

        camera.orthographicSize = 2f;
        Engine.RunFrame(Frame);
        // The trigger size follows a changed orthographic size: 2 × 2 × 2 = 8 wide, 2 × 2 = 4
        // high.
        Assert.Equal(new Vector2(8f, 4f), view.size);
    }

    [Fact]
    public void Job19_WallsSitOnTheViewEdgesScaledToItsHeight()
    {
        MainCamera(1f, 0f);
        WallFollowCameraEdge left = Add<WallFollowCameraEdge>("Left wall");
        left.transform.position = new Vector3(0f, 2f, 0f);
        WallFollowCameraEdge right = Add<WallFollowCameraEdge>("Right wall");
        right.wallSide = WallFollowCameraEdge.Side.Right;
        Engine.RunFrame(Frame);
        // With the camera at x = 1 the edges are 1 - 10 = -9 and 1 + 10 = 11. Each wall keeps its
        // own y (2 and 0), and the right wall's y scale equals the view height of 10.
        Assert.Equal(new Vector3(-9f, 2f, 0f), left.transform.position);
        Assert.Equal(new Vector3(11f, 0f, 0f), right.transform.position);
        Assert.Equal(10f, right.transform.localScale.y);
    }

    [Fact]
    public void Job34_MaskShowsOnlyWhileTheRayReachesThisObjectFirst()
    {
        Transform origin = new GameObject("Origin").transform;
        origin.position = new Vector3(-5f, 0f, 0f);
        GameObject go = Inactive("Window");
        go.AddComponent<BoxCollider2D>();
        SpriteMask mask = go.AddComponent<SpriteMask>();
        // The ray starts at x = -5, so any collider between it and the window takes the first hit.
        go.AddComponent<ConditionalImageRenderer>().raycastOrigin = origin;
        go.SetActive(true);
        Engine.RunFrame(Frame);
        Assert.True(mask.enabled);

        // The wall at x = -2 is 3 units tall and lies between the origin and the window, so it
        // hides the mask. Disabling the wall's collider shows the mask again.
        BoxCollider2D wall = Box("Wall", -2f, 0f, 1f, 3f);
        Engine.RunFrame(Frame);
        Assert.False(mask.enabled);
        wall.enabled = false;
        Engine.RunFrame(Frame);
        Assert.True(mask.enabled);
    }

    [Fact]
    public void MissingParts_ScriptsDisableThemselvesAsTheySay()
    {
        ConditionalImageRenderer noMask = Add<ConditionalImageRenderer>("No mask");
        ConditionalImageRenderer noCamera = Add<ConditionalImageRenderer>("No camera");
        noCamera.gameObject.AddComponent<SpriteMask>();
        HPBarAnimatorController noSprite = Add<HPBarAnimatorController>("No sprite");
        noSprite.playerHealth = Add<HealthSystem>("Player");
        CameraCullingTrigger noCameraCulling = Add<CameraCullingTrigger>("No camera culling");
        BouncingPlatform noCollider = Add<BouncingPlatform>("No collider");
        SprayTrailGenerator noDecal = Add<SprayTrailGenerator>("No decal");
        // One frame is run while the log is captured. Each component finds its required part
        // missing, disables itself and logs without throwing.
        string log = Logged(() => Engine.RunFrame(Frame));

        Assert.False(noMask.enabled);
        Assert.False(noCamera.enabled);
        Assert.False(noSprite.enabled);
        Assert.False(noCameraCulling.enabled);
        Assert.False(noCollider.enabled);
        Assert.False(noDecal.enabled);
        Assert.Contains("SpriteMask nebyla nalezena", log);
        Assert.Contains("Nenalezena Hlavní kamera", log);
        Assert.DoesNotContain("Exception", log);
    }
}
