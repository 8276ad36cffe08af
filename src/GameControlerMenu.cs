/*
 * Runs the menu scene. On Start it shows the saved best score and gives the player a stored ID the
 * first time, when PlayerPrefs holds none and "0" comes back. It shows the name prompt until
 * submitName saves a name. Escape closes the high score table if it is open and quits otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

using GoogleMobileAds.Api;
using UnityEngine.SceneManagement;
using System;
using Proyecto26;
using Firebase.Database;

public class GameControlerMenu : MonoBehaviour
{

    private int bestScore = 0;
    public Text bestScoreText;
    public GameObject HighScoreTable;
    public GameObject getNameObject;
    public InputField input;

    private string userId;
    private string userName;
    

    void Start()
    {
        bestScore = PlayerPrefs.GetInt("BestScore", 0);
        bestScoreText.text = "My Best Score: " + bestScore;
        userId = PlayerPrefs.GetString("UserId", "0");
        // "0" is the default passed above, so it means no ID has been saved yet; the new ID is
        // stored so later runs reuse it.
        if (userId.Equals("0"))
        {
            userId = getUniqueID();
            PlayerPrefs.SetString("UserId", userId);
        }
        userName = PlayerPrefs.GetString("UserName", "0");
        // The prompt stays up until submitName stores the input field's text.
        if (userName.Equals("0"))
            getNameObject.SetActive(true);
    }

    void Update()
    {
        //test parametro salir
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if(HighScoreTable.activeSelf == true)
            {
                HighScoreTable.SetActive(false);
            } else
            {
                Application.Quit();
            }
            
        }
    }

    public void showWorldBestScore()
    {
        this.HighScoreTable.SetActive(true);
    }

    public void hideWorldBestScore()
    {
        this.HighScoreTable.SetActive(false);
    }

    public void quitGame()
    {
        Application.Quit();
    }

    public void submitName()
    {
        PlayerPrefs.SetString("UserName", input.text);
        getNameObject.SetActive(false);
    }

    private string getUniqueID()
    {
        DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // Whole seconds since the fixed UTC moment, cut to an int, are followed by two random
        // values from 0 to 999999, giving an ID shaped like 123s45s678.
        int secondsSinceEpoch = (Int32)(DateTime.UtcNow - EPOCH).TotalSeconds;
        int r1 = UnityEngine.Random.Range(0, 1000000);
        int r2 = UnityEngine.Random.Range(0, 1000000);

        return secondsSinceEpoch + "s" + r1 + "s" + r2;
    }
}
