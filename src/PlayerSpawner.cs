/*
 * Configures the scene and each player as they join. Awake picks a random arena, moves the camera
 * to that arena's position, shows the lobby and disables both HP bars. HandlePlayerJoined uses
 * playerIndex to choose a spawn point, an animator controller and, for index 1, an alternate
 * projectile. It also assigns the game-over UI, the ground mask and an HP bar. Once both index 0
 * and index 1 have joined, the two HealthSystems are linked as opponents and the tilt controller
 * gets both transforms. Each player then gets a direction indicator as a child, which receives the
 * LookDirection action.
 */
using UnityEngine; 
using UnityEngine.InputSystem;

public class PlayerSpawner : MonoBehaviour
{
    [Header("Arena Settings")]
    public ArenaConfig[] arenas;
    /// <summary>
    /// Stays null when arenas is empty; joins then stop after hiding the lobby.
    /// </summary>
    private ArenaConfig selectedArena;

    [Header("Prefabs & UI")]
    [SerializeField] private GameObject directionIndicatorPrefab;
    [SerializeField] private GameObject projectilePrefabPlayer2;
    [SerializeField] private GameObject lobbyUI; 
    
    // Reference na GameOverUI z Inspektoru
    [Tooltip("Tento objekt bude přiřazen do HealthSystemu každého hráče.")]
    [SerializeField] private GameObject gameOverUIReference;

    [Header("Nastavení Hráčů")]
    [SerializeField] private RuntimeAnimatorController[] animators;
    [SerializeField] private GameObject groundObject;
    [SerializeField] private CameraFollow2D cameraFollow;
    [SerializeField] private GameObject HP_Bar; 
    
    [Header("Dynamické Nastavení Arény")]
    [SerializeField] private ArenaTiltController arenaTiltController; 

    [Header("HP Bar Odkazy")]
    [SerializeField] private HPBarAnimatorController hpBarPlayer1;
    [SerializeField] private HPBarAnimatorController hpBarPlayer2;

    // Odkazy na instance hráčů
    private GameObject player1Object;
    private GameObject player2Object;

    private void Awake()
    {
        SelectRandomArenaAndSetupCamera();

        if (lobbyUI != null) {
            lobbyUI.SetActive(true); 
        }

        // HP Bary se zapnou až po připojení hráčů
        if (hpBarPlayer1 != null) hpBarPlayer1.enabled = false;
        if (hpBarPlayer2 != null) hpBarPlayer2.enabled = false; 
    }

    public void HandlePlayerJoined(PlayerInput playerInput)
    {
        if (lobbyUI != null && lobbyUI.activeSelf)
        {
            // The lobby is hidden on the first join, even if the rest of the setup returns early.
            lobbyUI.SetActive(false);
        }
        
        int index = playerInput.playerIndex;
        GameObject playerGO = playerInput.gameObject;
        
        if (playerGO == null || selectedArena == null) return;

        // 1. Nastavení pozice
        if (index < selectedArena.arenaSpawnPoints.Length && selectedArena.arenaSpawnPoints[index] != null)
        {
            // Indices beyond the arena's spawn points, or empty slots, leave the player where it
            // was spawned.
            playerGO.transform.position = selectedArena.arenaSpawnPoints[index].position;
        }

        // 2. Nastavení animátoru
        Animator anim = playerGO.GetComponent<Animator>();
        if (anim != null && index < animators.Length)
        {
            anim.runtimeAnimatorController = animators[index];
        }

        // 3. KONFIGURACE HEALTH SYSTEM A UI
        HealthSystem hs = playerGO.GetComponent<HealthSystem>();
        if (hs != null && gameOverUIReference != null)
        {
            hs.gameOverUI = gameOverUIReference;
        }

        // 3b. Konfigurace Player Attack (Projektil pro P2)
        PlayerAttack attack = playerGO.GetComponent<PlayerAttack>();
        // Only index 1 gets the alternate projectile; other players keep the prefab's own
        // projectile.
        if (attack != null && index == 1)
        {
            // Nastavení unikátního projektilu pro P2
            if (projectilePrefabPlayer2 != null)
            {
                attack.projectilePrefab = projectilePrefabPlayer2;
            }
        }

        // 4. Zemní layer a referenční body
        PlayerMovement movement = playerGO.GetComponent<PlayerMovement>();
        if (movement != null)
        {
            movement.groundLayer = GetGroundLayerMask();
            // Transform.Find without a path searches only direct children.
            Transform groundCheck = playerGO.transform.Find("GroundCheck");
            if (groundCheck != null)
            {
                movement.groundCheck = groundCheck;
            }
        }
        
        // 5. Uložení objektů a Dynamické propojení HP Barů
        if (index == 0)
        {
            player1Object = playerGO;
            // Propojení HP Baru P1
            if (hpBarPlayer1 != null && hs != null)
            {
                // HP bars are enabled only once a HealthSystem is linked to them.
                hpBarPlayer1.playerHealth = hs;
                hpBarPlayer1.enabled = true;
                Debug.Log("✅ HP Bar 1 aktivován a propojen.");
            }
        }
        else if (index == 1) 
        {
            player2Object = playerGO;
            playerGO.name = "Player2(Clone)"; // Důležité pro correct referencing v jiných scriptech
            
            // Propojení HP Baru P2
            if (hpBarPlayer2 != null && hs != null)
            {
                hpBarPlayer2.playerHealth = hs;
                hpBarPlayer2.enabled = true;
                Debug.Log("✅ HP Bar 2 aktivován a propojen.");
            }
        }
        
        // This runs on every join but acts only once both player slots are filled.
        AssignOpponentsIfReady();

        SpawnDirectionIndicatorForPlayer(playerInput);
    }

    private void SelectRandomArenaAndSetupCamera()
    {
        if (arenas == null || arenas.Length == 0) return;
        
        // The integer overload of Random.Range excludes the max, so the index is 0 to Length-1.
        int randomIndex = Random.Range(0, arenas.Length);
        selectedArena = arenas[randomIndex];
        
        if (cameraFollow != null)
            cameraFollow.transform.position = selectedArena.cameraPosition;
    }
    
    private LayerMask GetGroundLayerMask()
    {
        if (groundObject == null) return 0;
        // Returns a single-layer mask; for example, layer 6 gives 1 << 6 = 64. With no
        // groundObject it returns 0, which matches no layers.
        return 1 << groundObject.layer;
    }

    private void SpawnDirectionIndicatorForPlayer(PlayerInput playerInput)
    {
        if (directionIndicatorPrefab == null) return;
        
        // The indicator is parented to the player, so it moves with the player.
        GameObject newIndicatorGO = Instantiate(directionIndicatorPrefab, playerInput.transform);
        DirectionIndicator indicatorScript = newIndicatorGO.GetComponent<DirectionIndicator>();
        
        if (indicatorScript != null)
        {
            PlayerAttack playerAttack = playerInput.GetComponent<PlayerAttack>();
            if (playerAttack != null)
            {
                // Nastavení reference pro střelbu a meele
                playerAttack.directionIndicator = indicatorScript; 
            }
            
            ConnectIndicatorInput(playerInput, indicatorScript);
        }
    }
    
    private void ConnectIndicatorInput(PlayerInput playerInput, DirectionIndicator indicator)
    {
        // Přeposílá akci LookDirection do indikátoru
        playerInput.onActionTriggered += context => 
        {
            // Every action on this PlayerInput reaches the handler, so it filters by action name;
            // the lambda keeps this specific indicator.
            if (context.action.name == "LookDirection")
            {
                indicator.OnLookDirection(context);
            }
        };
    }
    
    // --- METODY PRO PROPOJENÍ IDENTITY HRÁČŮ ---
    private void AssignOpponentsIfReady()
    {
        if (player1Object != null && player2Object != null)
        {
            HealthSystem hs1 = player1Object.GetComponent<HealthSystem>();
            HealthSystem hs2 = player2Object.GetComponent<HealthSystem>();

            // Nastavení opponenta pro HealthSystem
            if (hs1 != null && hs2 != null)
            {
                hs1.opponent = hs2;
                // The link goes both ways, so damage to either player can heal the other through
                // HealthSystem.HandleHit.
                hs2.opponent = hs1;
            }

            ConnectTiltController();
        }
    }
    
    private void ConnectTiltController()
    {
        if (arenaTiltController != null && player1Object != null && player2Object != null)
        {
            arenaTiltController.player1 = player1Object.transform;
            arenaTiltController.player2 = player2Object.transform;
        }
    }
}
