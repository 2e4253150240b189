/*
 * Keeps the player's per-level results in PlayerPrefs and tallies the running level's points and
 * seconds from MessageDispatcher messages. On first run it creates 100-entry lists with only level
 * 1 unlocked. On completion it scores stars from elapsed versus target time, stores the results,
 * unlocks the next level and saves. Each change is echoed to the UI through messages ending in UI,
 * and OnLevelEnd resets the running tallies.
 */
using UnityEngine;
using System.Collections.Generic;
using com.ootii.Messages;

public class PlayerController : MonoBehaviour {
	public const int LEVELAMOUNT = 100;

	public const int LEVELAMOUNTACTIVE = 10;

    protected int currentPoints;
    protected int currentTimeInSeconds;
    protected int currentStars;

    /// <summary>
    /// Parallel lists indexed by level number minus one: -1 marks a locked level, 0 an unlocked one
    /// with no result.
    /// </summary>
    protected List<int> levelPoints;
    protected List<int> levelTimeSec;
    protected List<int> levelStars;
	// Use this for initialization
	void Awake()
    {
		MessageDispatcher.AddListener("OnLevelTimeUpdate", OnLevelTimeUpdate, true );
		MessageDispatcher.AddListener("OnCoinPickUp", OnCoinPickUpUpdate, true );
		MessageDispatcher.AddListener("OnLevelComplete", OnLevelComplete, true );
		MessageDispatcher.AddListener("OnLevelEnd", OnLevelEnd, true );

        MessageDispatcher.AddListener("OnStarsUpdate", OnStarsUpdate, true);
        MessageDispatcher.AddListener("OnSoundUpdate", OnSoundUpdate, true);
	}
	
	void Start ()
    {
        ReadValues();
	}

	void ReadValues()
	{
		// The "player" key marks a saved profile whose three arrays were written by SaveValues.
		if(PlayerPrefs.HasKey("player"))
        {
            levelPoints = new List<int>(PlayerPrefsX.GetIntArray("levelPoints"));
            levelTimeSec = new List<int>(PlayerPrefsX.GetIntArray("levelTimeSec"));
            levelStars = new List<int>(PlayerPrefsX.GetIntArray("levelStars"));
            if (PlayerPrefs.HasKey("Sound"))
            {
                // The sound state is only pushed to the UI when an existing profile is loaded.
                MessageDispatcher.SendMessage(this, "OnSoundUpdateUI", PlayerPrefsX.GetBool("Sound"), 0);
            }
            
        }
        else
        {
            PlayerPrefs.SetString("player", "player");

            levelPoints = new List<int>(LEVELAMOUNT);
			levelTimeSec = new List<int>(LEVELAMOUNT);
			levelStars = new List<int>(LEVELAMOUNT);

			// Index 0 is level 1, unlocked at 0; indexes 1 to 99 start locked at -1.
			levelPoints.Add(0);
			levelTimeSec.Add(0);
			levelStars.Add(0);

			for(int i = 1; i < LEVELAMOUNT ; i++)
			{
				levelPoints.Add(-1);
				levelTimeSec.Add(-1);
				levelStars.Add(-1);
			}

            PlayerPrefsX.SetBool("Sound", true);
            SaveValues();
        }

		// Sent for both new and loaded profiles, delayed by ten frame times.
		MessageDispatcher.SendMessage(this,"OnProfileLoaded",levelStars.ToArray(), Time.deltaTime*10.0f);

    }

    void SaveValues()
    {
        PlayerPrefsX.SetIntArray("levelPoints", levelPoints.ToArray());
        PlayerPrefsX.SetIntArray("levelTimeSec", levelTimeSec.ToArray());
        PlayerPrefsX.SetIntArray("levelStars", levelStars.ToArray());

        PlayerPrefs.Save();
    }

	void ProcessPoints(int amount)
	{
		currentPoints += amount;

		MessageDispatcher.SendMessage(this,"OnCoinPickUpUI", currentPoints, 0);
	}

	void ProcessTime(int seconds)
	{
		currentTimeInSeconds += seconds;

		MessageDispatcher.SendMessage(this,"OnLevelTimeUpdateUI", currentTimeInSeconds, 0);
	}

	/// <summary>
	/// Stars from seconds over target: under 8 gives 3, under 16 gives 2, under 32 gives 1,
	/// otherwise 0. For example, target 60 and 70 s gives a gap of 10 and 2 stars, and finishing
	/// early gives 3.
	/// </summary>
	void CalculateStars(int targetTime)
	{
		int gap = currentTimeInSeconds - targetTime;

		currentStars = 0;

		if(gap < 32)
		{
			currentStars = 1;
			if(gap < 16)
			{
				currentStars = 2;
				if(gap < 8)
				{
					currentStars = 3;
				}
			}
		}


	}

    void SubmitScore(int level, int targetTime)
    {
		// Earlier results for the level are replaced, even if they were better.
		CalculateStars(targetTime);

        // Level numbers are 1-based; completing level N stores results at N-1 and unlocks N by
        // setting its entry to 0 when it is still locked and in the lists.
        if(level > LEVELAMOUNT)
        {
			levelPoints.Add(currentPoints);
            levelTimeSec.Add(currentTimeInSeconds);
            levelStars.Add(currentStars);
        }
        else
        {
            levelPoints[level-1] = currentPoints;
            levelTimeSec[level-1] = currentTimeInSeconds;
            levelStars[level-1] = currentStars;

			// Completing level 1 writes index 0 and unlocks index 1 if it still holds -1; level
			// 100 unlocks nothing because index 100 is past the list.
			if(level < levelStars.Count && levelStars[level] == -1)
			{
				levelPoints[level] = 0;
				levelTimeSec[level] = 0;
				levelStars[level] = 0;
			}
        }

        SaveValues();

		MessageDispatcher.SendMessage(this,"OnLevelCompleteUI", new int[3]{currentPoints , currentTimeInSeconds, currentStars}, Time.deltaTime);
    }

	void ClearScore()
	{
		// Runs on every OnLevelEnd, so a restart counts from zero.
		currentPoints = currentStars = currentTimeInSeconds = 0;
	}

	#region Signals

	void OnLevelTimeUpdate(IMessage rMessage)
	{
		// Each tick from LevelController carries 1 second.
		ProcessTime((int) rMessage.Data);
	}

	void OnCoinPickUpUpdate(IMessage rMessage)
	{
		ProcessPoints((int)rMessage.Data);
	}

    void OnStarsUpdate(IMessage rMessage)
    {
        ReturnStars();
    }

    void ReturnStars()
    {
		MessageDispatcher.SendMessage(this,"OnProfileLoaded",levelStars.ToArray(), Time.deltaTime*10.0f);
    }

	void OnLevelComplete(IMessage rMessage)
	{
		int [] sent = rMessage.Data as int[];

		SubmitScore(sent[0], sent[1]);
	}

	void OnLevelEnd(IMessage rMessage)
	{
		ClearScore ();
	}

    void OnSoundUpdate(IMessage rMessage)
    {
        Debug.Log("OnSoundUpdate" + rMessage.Data.ToString());

        // The sound flag is saved at once, apart from the level progress.
        PlayerPrefsX.SetBool("Sound", (bool)rMessage.Data);
        PlayerPrefs.Save();
    }


	#endregion
}
