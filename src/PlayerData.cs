/*
 * Holds the player data that JsonUtility writes out from the public fields. Each property setter
 * stores its value and raises a static event: most raise OnPlayerDataChange, SavedState raises
 * OnSave, and PlayerDataManager saves the file on both. Writing the fields directly, or changing
 * the owned-skin list, raises nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlayerData
{
    public int _highscore;
    public int _coins;
    public PlayerSkinEntity _playerSkin;
    public string _playerSkinName;
    public List<PlayerSkinEntity> playerSkins;
    public List<string> _ownedPlayerSkins;
    public int _nextRewardedVideoTime;
    public int _nextAdTime;
    public SavedState _savedState;

    /// <summary>
    /// The default skin is both selected and owned; new PlayerData() calls this constructor, not
    /// the one whose parameters are all optional.
    /// </summary>
    public PlayerData()
    {
        _playerSkinName = "Default";
        _ownedPlayerSkins = new List<string>()
        {
            "Default"
        };
    }

    /// <summary>
    /// Leaves the skin name and owned list unset and raises OnPlayerDataChange twice through the
    /// setters.
    /// </summary>
    public PlayerData(int highscore = 0, int coins = 0)
    {
        Highscore = highscore;
        Coins = coins;
    }

    public static event Action<PlayerData> OnPlayerDataChange;
    public static event Action<PlayerData> OnSave;

    public int Highscore
    {
        get
        {
            return _highscore;
        }
        set
        {
            _highscore = value;
            OnPlayerDataChange(this);
        }
    }
    public int Coins
    {
        get
        {
            return _coins;
        }
        set
        {
            _coins = value;
            OnPlayerDataChange(this);
        }
    }
    public PlayerSkinEntity CurentPlayerSkin
    {
        get
        {
            return _playerSkin;
        }
        set
        {
            _playerSkin = value;
            OnPlayerDataChange(this);
        }
    }
    public string PlayerSkinName
    {
        get
        {
            return _playerSkinName;
        }
        set
        {
            _playerSkinName = value;
            OnPlayerDataChange(this);
        }
    }
    public int NextRewardedVideoTime
    {
        get
        {
            return _nextRewardedVideoTime;
        }
        set
        {
            _nextRewardedVideoTime = value;
            OnPlayerDataChange(this);
        }
    }
    public int NextAdTime
    {
        get
        {
            return _nextAdTime;
        }
        set
        {
            _nextAdTime = value;
            OnPlayerDataChange(this);
        }
    }
    public SavedState SavedState
    {
        get
        {
            return _savedState;
        }
        set
        {
            _savedState = value;
            OnSave(this);
        }
    }

    public void AddPlayerSkin(string skinName)
    {
        // Names are stored once; adding one already owned changes nothing.
        if (!_ownedPlayerSkins.Contains(skinName))
        {
            _ownedPlayerSkins.Add(skinName);
        }
    }

    public bool ContainsPlayerSkin(string skinName)
    {
        return _ownedPlayerSkins.Contains(skinName);
    }

    public override string ToString()
    {
        // PlayerDataManager uses this JSON of a new instance as the data kept when no save file is
        // read.
        return JsonUtility.ToJson(this);
    }
}
