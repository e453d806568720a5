/// <summary>
/// Plain data record for one colony's progress: its id, difficulty, scene, unlock and conquest
/// flags, stars, percentage, looted gold and rum, and number of tries. Every field is private, is
/// exposed through a get/set property, and can be filled either field by field after the
/// parameterless constructor or all at once through the full constructor.
/// </summary>
public class ColonyData
{
    /// <summary>
    /// Public field, so unlike the other values it is read and written directly rather than through
    /// a property.
    /// </summary>
    public int SceneId;

    // private fields
    private eColonyDifficulty _Difficulty;
    private string _ColonyId;
    private bool _IsUnlocked = false;
    private bool _IsConquered = false;
    private int _Stars;
    private int _Percentage;
    private int _GoldLooted;
    private int _RumLooted;
    private int _Tries;

    /// <summary>
    /// Public constructor, create default data here
    /// MUST HAVE OR JSON SERIALIZE WILL THROW
    /// </summary>
    public ColonyData()
    {
        _ColonyId = string.Empty;
        _Difficulty = eColonyDifficulty.EASY;
        // Default scene id is 6, not 0, so a colony built from defaults does not point at scene 0.
        SceneId = 6; // just because initialization
        _IsUnlocked = false;
        _IsConquered = false;
        _Stars = 0;
        _Percentage = 0;
        _GoldLooted = 0;
        _RumLooted = 0;
        _Tries = 0;
    }

    /// <summary>
    /// Takes no stars or percentage, so those two stay at the int default of zero until set through
    /// their properties.
    /// </summary>
    public ColonyData(string _colonyId, eColonyDifficulty _difficulty, int sceneId, bool _isUnlocked, bool _isConquered, int gold, int rum, int tries)
    {
        _ColonyId = _colonyId;
        _Difficulty = _difficulty;
        SceneId = sceneId;
        _IsUnlocked = _isUnlocked;
        _IsConquered = _isConquered;
        _GoldLooted = gold;
        _RumLooted = rum;
        _Tries = tries;
    }

    #region Getter n Setters
    public eColonyDifficulty Difficulty
    {
        get { return _Difficulty; }
        set { _Difficulty = value; }
    }

    public string ColonyId
    {
        get { return _ColonyId; }
        set { _ColonyId = value; }
    }

    public bool IsUnlocked
    {
        get { return _IsUnlocked; }
        set { _IsUnlocked = value; }
    }

    public bool IsConquered
    {
        get { return _IsConquered; }
        set { _IsConquered = value; }
    }

    public int Stars
    {
        get { return _Stars; }
        set { _Stars = value; }
    }

    public int Percentage
    {
        get { return _Percentage; }
        set { _Percentage = value; }
    }

    public int GoldLooted
    {
        get { return _GoldLooted; }
        set { _GoldLooted = value; }
    }

    public int RumLooted
    {
        get { return _RumLooted; }
        set { _RumLooted = value; }
    }

    public int Tries
    {
        get { return _Tries; }
        set { _Tries = value; }
    }
    #endregion
}
