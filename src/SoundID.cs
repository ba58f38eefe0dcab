/// <summary>
/// Names of the sound ids that SoundSys.PlaySound plays (see SoundSys.SetAudioClip).
/// </summary>
public static class SoundID
{
    /// <summary>
    /// The ids run from 0 to 28 without gaps. They are plain ints, so any int can be passed where a
    /// sound id is expected.
    /// </summary>
    public const int None = 0;
    public const int Beep1 = 1;
    public const int Beep2 = 2;
    /// <summary>
    /// InfoPanelControl.ShowWarning plays this sound unless its playSound argument is false.
    /// </summary>
    public const int Error = 3;
    public const int Notification = 4;
    public const int Knowledge = 5;
    public const int Beep3 = 6;
    public const int Menu = 7;
    public const int Beep4 = 8;
    public const int Tutorial = 9;
    public const int Repair = 10;
    public const int Loot = 11;
    public const int LevelUp = 12;
    public const int Activate = 13;
    public const int Deactivate = 14;
    public const int Capacitor = 15;
    public const int Notification4 = 16;
    public const int Notification5 = 17;
    public const int Notification6 = 18;
    public const int Notification7 = 19;
    public const int Loot2 = 20;
    public const int Cash = 21;
    public const int Boom = 22;
    public const int LaunchShip = 23;
    public const int ShipExplosion = 24;
    public const int ChargeLoaded = 25;
    public const int Warning = 26;
    public const int Notification8 = 27;
    public const int Notification9 = 28;
}
