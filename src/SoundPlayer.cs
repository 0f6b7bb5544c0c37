/*
 * Plays impact one-shots on this GameObject's AudioSource, choosing the clip by collider tag and
 * scaling volume with speed. It also plays defaultSound in a loop on a second AudioSource that it
 * adds itself, with the loop's volume following speed. Two tags are control signals: "ON" loads
 * targetSceneName and "OFF" quits. Awake builds the tag map and configures both sources and the
 * reverb, so the other methods rely on it having run.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

[System.Serializable]
public class TagSoundPair
{
    public string tag;
    public AudioClip soundClip;
}

public class SoundPlayer : MonoBehaviour
{
    [Header("Game Control Settings")]
    [Tooltip("Název scény, na kterou se má přepnout při detekci tagu 'ON'.")]
    public string targetSceneName = "NewSceneName"; 

    [Header("Sound Settings")]
    [Tooltip("Definujte mapování tagů (např. 'Platform', 'Wood') ke zvukovým klipům.")]
    public List<TagSoundPair> soundMappings = new List<TagSoundPair>();

    [Tooltip("Celková hlasitost přehrávání zvuku (modulována rychlostí).")]
    [Range(0f, 1f)]
    public float volume = 1f;
    
    [Tooltip("Výchozí zvuk, který se přehrává v konstantní smyčce, dokud je projektil v pohybu.")]
    public AudioClip defaultSound;

    [Header("Volume Mapping (Dynamic)")]
    [Tooltip("Rychlost projektilu, která se považuje za maximální pro 100% hlasitost.")]
    public float maxVolumeSpeed = 50f; 

    [Header("3D Sound Falloff Settings")]
    [Tooltip("Vzdálenost (v jednotkách Unity), pod kterou je zvuk slyšet na plnou hlasitost.")]
    public float minDistance = 1f;

    [Tooltip("Vzdálenost (v jednotkách Unity), po které zvuk zcela zanikne.")]
    public float maxDistance = 20f;
    
    // Možnost zapnout/vypnout efekt reverb
    [Header("Reverb (Hala) Settings")]
    [Tooltip("Povolit efekt dozvuku haly.")]
    public bool enableHallReverb = true;
    [Tooltip("Typ dozvuku (pro efekt haly použijte 'Hall' nebo 'Cathedral').")]
    public AudioReverbPreset reverbPreset = AudioReverbPreset.Hallway;
    [Range(-20f, 0f)]
    [Tooltip("Úroveň mokrého zvuku (efektu) - čím blíže k 0, tím silnější dozvuk.")]
    public float wetLevel = -3f;


    /// <summary>
    /// The map is built once in Awake, so later edits to soundMappings have no effect.
    /// </summary>
    private Dictionary<string, AudioClip> soundMap;
    private AudioSource audioSourceCache;
    private AudioSource loopingAudioSource;
    private AudioReverbFilter reverbFilterCache; // Cache pro filter

    void Awake()
    {
        soundMap = new Dictionary<string, AudioClip>();
        
        foreach (var mapping in soundMappings)
        {
            // Entries with no clip are skipped. For a repeated tag, the first entry with a clip
            // wins.
            if (mapping.soundClip != null && !soundMap.ContainsKey(mapping.tag))
            {
                soundMap.Add(mapping.tag, mapping.soundClip);
            }
        }
        
        audioSourceCache = GetComponent<AudioSource>();
        if (audioSourceCache == null)
        {
             Debug.LogError("SoundPlayer: Missing AudioSource component on this GameObject! Sound effects will not work.");
        }
        else
        {
            // A spatialBlend of 1 makes the sound fully 3D with logarithmic falloff between
            // minDistance and maxDistance. These distances are only read here.
            audioSourceCache.spatialBlend = 1f; 
            audioSourceCache.playOnAwake = false;
            audioSourceCache.minDistance = minDistance;
            audioSourceCache.maxDistance = maxDistance;
            audioSourceCache.rolloffMode = AudioRolloffMode.Logarithmic; 
        }

        // Inicializace Looping Source (používá se pro smyčkový zvuk)
        loopingAudioSource = gameObject.AddComponent<AudioSource>();
        // This source is always added, never looked up, so it stays separate from the one-shot
        // source. It uses the same 3D settings as that source.
        loopingAudioSource.spatialBlend = 1f; 
        loopingAudioSource.loop = true;
        loopingAudioSource.playOnAwake = false;
        loopingAudioSource.minDistance = minDistance;
        loopingAudioSource.maxDistance = maxDistance;
        loopingAudioSource.rolloffMode = AudioRolloffMode.Logarithmic;
        
        // Přidání/Aktualizace filtru reverbu, pokud je povoleno
        reverbFilterCache = GetComponent<AudioReverbFilter>();
        
        if (enableHallReverb)
        {
            if (reverbFilterCache == null)
            {
                reverbFilterCache = gameObject.AddComponent<AudioReverbFilter>();
            }

            // Nastavení přednastaveného efektu
            reverbFilterCache.reverbPreset = reverbPreset;
            // DryLevel (0 dB je výchozí)
            reverbFilterCache.dryLevel = 0f; 
            reverbFilterCache.enabled = true;
        }
        else if (reverbFilterCache != null)
        {
            // Pokud je reverb zakázán, ale komponenta existuje, vypněte ji
            reverbFilterCache.enabled = false;
        }
    }

    /// <summary>
    /// "ON" and "OFF" are checked before the AudioSource, so scene change and quit still work
    /// without it. A tag with no mapped clip plays nothing.
    /// </summary>
    public void PlayCollisionSound(string colliderTag, Vector3 hitPosition, float collisionSpeed)
    {
        if (colliderTag == "ON")
        {
            ChangeScene();
            return;
        }
        
        if (colliderTag == "OFF")
        {
            QuitGame();
            return;
        }
        
        if (audioSourceCache == null || !audioSourceCache.enabled) return;

        AudioClip clipToPlay = null;
        soundMap.TryGetValue(colliderTag, out clipToPlay);

        if (clipToPlay != null)
        {
            // Vypočítání hlasitosti na základě rychlosti
            float speedFactor = Mathf.Clamp01(collisionSpeed / maxVolumeSpeed);
            float finalVolume = volume * speedFactor;
            
            // This moves the whole GameObject, including the looping source, to the impact point
            // so the one-shot is heard from there.
            transform.position = hitPosition;
            
            audioSourceCache.PlayOneShot(clipToPlay, finalVolume);
        }
    }
    
    private void ChangeScene()
    {
        if (string.IsNullOrEmpty(targetSceneName))
        {
            Debug.LogError("Target Scene Name is empty! Cannot switch scene.");
            return;
        }

        try
        {
            SceneManager.LoadScene(targetSceneName);
            Debug.Log($"Scene changed to: {targetSceneName}");
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Failed to load scene '{targetSceneName}'. Make sure the name is correct and the scene is added to Build Settings. Error: {e.Message}");
        }
    }
    
    private void QuitGame()
    {
        Debug.Log("Game is quitting...");
        // Application.Quit is ignored when running in the Editor.
        Application.Quit();
    }

    /// <summary>
    /// The volume is set once the loop is playing, in the same call, so the loop starts at the
    /// right level.
    /// </summary>
    public void StartLoopedSound(float speed)
    {
        if (loopingAudioSource == null || defaultSound == null)
            return;
        
        if (loopingAudioSource.clip != defaultSound)
        {
            loopingAudioSource.clip = defaultSound;
        }
        
        // A loop that is already playing is not restarted, so repeated launches only change its
        // volume.
        if (!loopingAudioSource.isPlaying)
        {
            loopingAudioSource.Play();
        }
        
        UpdateLoopedSoundVolume(speed);
    }
    
    /// <summary>
    /// This only works while the loop is playing, so it never starts playback. ProjectileBounce
    /// calls it every moving frame.
    /// </summary>
    public void UpdateLoopedSoundVolume(float speed)
    {
        if (loopingAudioSource == null || !loopingAudioSource.isPlaying)
            return;
            
        float speedFactor = Mathf.Clamp01(speed / maxVolumeSpeed);
        loopingAudioSource.volume = volume * speedFactor;
    }
    
    /// <summary>
    /// Calling this while the loop is already stopped does nothing.
    /// </summary>
    public void StopLoopedSound()
    {
        if (loopingAudioSource != null && loopingAudioSource.isPlaying)
        {
            loopingAudioSource.Stop();
        }
    }
}
