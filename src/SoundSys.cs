using UnityEngine;

//This script contains all SFX and when needed
//To play one uses a proxy method and we play from here
public static class SoundSys
{
    /// <summary>
    /// Has a single clip that each call replaces, while audioS2 below plays non-interrupting
    /// one-shots.
    /// </summary>
    static AudioSource audioS;
    static AudioSource audioS2;

    /// <summary>
    /// Shared across calls, so an unmapped id replays whatever clip was chosen last.
    /// </summary>
    static AudioClip audioClip;
    static AudioClip beep_1;
    static AudioClip beep_2;
    static AudioClip beep_3;
    static AudioClip beep_4;
    static AudioClip beep_5;
    static AudioClip beep_6;
    static AudioClip error_1;
    static AudioClip notif_1;
    static AudioClip notif_2;
    static AudioClip notif_3;
    static AudioClip notif_4;
    static AudioClip notif_5;
    static AudioClip notif_6;
    static AudioClip notif_7;
    static AudioClip notif_8;
    static AudioClip notif_9;
    static AudioClip click;
    static AudioClip bell_1;
    static AudioClip repair;
    static AudioClip capacitor_1;
    static AudioClip loot_1;
    static AudioClip loot_2;
    static AudioClip cash;
    static AudioClip boom;
    static AudioClip launch_ship;
    static AudioClip ship_explosion;
    static AudioClip charge_loaded;
    static AudioClip warning;

    /// <summary>
    /// Starts at 0 until SetSFXVolume is called, so every sound is silent before then.
    /// </summary>
    public static float SFXvolume { get; private set; }
    /// <summary>
    /// The empty delegate lets OnChangeVolume fire with no subscribers without a null check.
    /// </summary>
    public static event System.Action OnChangeVolume = delegate{};    

    // Loads the audio clips and the audioSource components from the GameManager
    // the first time that it is called
    static void Validate()
    {
        // Only audioS is checked, so if one load throws part-way, the whole block runs again on
        // the next call.
        if (audioS == null)
        {
            // Needs a "GameManager"-tagged object with an AudioSource and a child named
            // "AudioSource2"; without them this throws on first play.
            audioS = GameObject.FindGameObjectWithTag("GameManager").GetComponent<AudioSource>();
            audioS2 = GameObject.FindGameObjectWithTag("GameManager").transform.Find("AudioSource2").GetComponent <AudioSource>();
            beep_1 = ObjManager.GetAudio("Audio/beep_1");
            beep_2 = ObjManager.GetAudio("Audio/beep_2");
            beep_3 = ObjManager.GetAudio("Audio/beep_3");
            beep_4 = ObjManager.GetAudio("Audio/beep_4");
            beep_5 = ObjManager.GetAudio("Audio/beep_5");
            beep_6 = ObjManager.GetAudio("Audio/beep_6");
            bell_1 = ObjManager.GetAudio("Audio/bell_1");
            error_1 = ObjManager.GetAudio("Audio/error_1");
            notif_1 = ObjManager.GetAudio("Audio/notif_1");
            notif_2 = ObjManager.GetAudio("Audio/notif_2");
            notif_3 = ObjManager.GetAudio("Audio/notif_3");
            notif_4 = ObjManager.GetAudio("Audio/notif_4");
            notif_5 = ObjManager.GetAudio("Audio/notif_5");
            notif_6 = ObjManager.GetAudio("Audio/notif_6");
            notif_7 = ObjManager.GetAudio("Audio/notif_7");
            notif_8 = ObjManager.GetAudio("Audio/notif_8");
            notif_9 = ObjManager.GetAudio("Audio/notif_9");
            click = ObjManager.GetAudio("Audio/click");
            repair = ObjManager.GetAudio("Audio/repair");
            // Names here differ from the files: loot uses the docking sounds, boom uses shot_3.
            loot_1 = ObjManager.GetAudio("Audio/docking_short");
            loot_2 = ObjManager.GetAudio("Audio/docking_short_2");
            capacitor_1 = ObjManager.GetAudio("Audio/capacitor_1");
            cash = ObjManager.GetAudio("Audio/cash");
            boom = ObjManager.GetAudio("Audio/shot_3");
            launch_ship = ObjManager.GetAudio("Audio/launch_ship_1");
            ship_explosion = ObjManager.GetAudio("Audio/explosion_far");
            charge_loaded = ObjManager.GetAudio("Audio/charge_loaded");
            warning = ObjManager.GetAudio("Audio/warning");
        }
    }

    /// <summary>
    /// A simple wrapper method for selecting the sound effect clip
    /// </summary>
    /// <param name="fxID">The id assigned to a sound</param>
    private static void SetAudioClip(int fxID)
    {
        // Ids 1 to 28 map to clips; ids are not in file order, e.g. 5 is notif_3 and 12 is
        // notif_2.
        switch (fxID)
        {
            // Id 0 and any unknown id leave audioClip unchanged instead of clearing it.
            case 0:
            break;
            //this case may never be use but act as failsafe
            default:
            break;

            case 1:
            audioClip = beep_1;
            break;
            case 2:
            audioClip = beep_2;
            break;
            case 3:
            audioClip = error_1;
            break;
            case 4:
            audioClip = notif_1;
            break;
            case 5:
            audioClip = notif_3;
            break;
            case 6:
            audioClip = beep_3;
            break;
            case 7:
            audioClip = click;
            break;

            case 8:
            audioClip = beep_4;
            break;
            case 9:
            audioClip = bell_1;
            break;
            case 10:
            audioClip = repair;
            break;

            case 11:
            audioClip = loot_1;
            break;
            case 12:
            audioClip = notif_2;
            break;
            case 13:
            audioClip = beep_5;
            break;
            case 14:
            audioClip = beep_6;
            break;
            case 15:
            audioClip = capacitor_1;
            break;
            case 16:
            audioClip = notif_4;
            break;
            case 17:
            audioClip = notif_5;
            break;
            case 18:
            audioClip = notif_6;
            break;
            case 19:
            audioClip = notif_7;
            break;
            case 20:
            audioClip = loot_2;
            break;
            case 21:
            audioClip = cash;
            break;
            case 22:
            audioClip = boom;
            break;

            case 23:
            audioClip = launch_ship;
            break;
            case 24:
            audioClip = ship_explosion;
            break;
            case 25:
            audioClip = charge_loaded;
            break;
            case 26:
            audioClip = warning;
            break;
            case 27:
            audioClip = notif_8;
            break;
            case 28:
            audioClip = notif_9;
            break;
        }
    }

	/// <summary>
	/// PlaySound plays a wanted sound with a clip assigned in SetAudioClip by id. This method
	/// can be heavy used since we are not creating a new
	/// game object to do it but we are caching references
	/// </summary>
	/// <param name="id"> the id assigned to a sound. </param>
	/// <param name="keepPlaying"> the sound is played as one shot on the second audio source without interrupting other sounds </param>
	public static void PlaySound(int id, bool keepPlaying = true)
	{
        // Must run first so the sources and clips are loaded before any clip is chosen or played.
        Validate();
        SetAudioClip(id);
        // PlayOneShot overlaps earlier sounds on audioS2; the other branch swaps the clip on
        // audioS and cuts off what it was playing.
        if(keepPlaying)
            {audioS2.volume = SFXvolume; audioS2.PlayOneShot(audioClip);}
		else
            {audioS.volume = SFXvolume; audioS.clip = audioClip; audioS.Play();}
	}

    /// <summary>
    /// No range check; AudioSource clamps volume to 0..1 when the value is applied on the next
    /// play.
    /// </summary>
    public static void SetSFXVolume(float newVolume)
    {
        SFXvolume = newVolume;
        // Listeners fire on every set, even if the value did not change.
        OnChangeVolume();
    }
}
