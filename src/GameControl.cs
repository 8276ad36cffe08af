using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using GoogleMobileAds.Api;
using System;
using Firebase;
using Firebase.Database;
using Firebase.Unity.Editor;

/// <summary>
/// Single scene controller. Bird, column, columnPool and scrollingObject read gameStarted, gameOver
/// and scrollSpeed through instance.
/// </summary>
public class GameControl : MonoBehaviour
{
    private AudioSource point;

    public GameObject GameOverImage;
    public GameObject ScoreText;
    public GameObject BronzeMedal;
    public GameObject SilverMedal;
    public GameObject GoldMedal;
    public GameObject PlatinumMedal;
    public GameObject Restart;
    public GameObject beReady;


    //making a static instance of the GameControl script
    public static GameControl instance;

    
    public bool gameOver = false;
    public bool gameStarted = false;
    public float scrollSpeed = -1.8f;
    private float gameOverImageY = 20f;
    private float gameOverImageDownSpeed = 20f;

    public Text scoreText;
    public Text finalScoreText;
    public Text bestScoreText;
    public GameObject NewBest;

    private int score = 0;
    private int finalScore = 0;
    private int bestScore = 0;
    private int oldBestScore;

    private string userId;
    private string userName;

    //time to wait after flying into wall before moving in to the gameOver stuff
    private int timeBeforeGameOver = 0;

    //datbase reference object for firebase SDK
    private DatabaseReference highScoreReference;

    //InterstitialAd object
    private InterstitialAd interstitial;

    //address of the scores database
    public string databaseUrl = "https://scores-db.example/";

    // Use this for initialization
    private void Awake()
    {
        //getting access to your GameControler script with the static instance of
        //since GameControl script is attached to > gameControl object in scene,
        //if theres no game control instance of it, make this one
        //searchs for gameControler object in scene
        if (instance == null)
        {
            //establish game controler script as the current game controler
            instance = this;

        }
        else if (instance != this)
        {

            // Only the first controller is kept, so instance points at one object.
            Destroy(gameObject);
        }

        RequestInterstitial();
    }

    void Start()
    {
        //audio source on gameControler
        point = GetComponent<AudioSource>();//gets the audio source component of the object it is attached to

        // This stays the best from before this run even after BirdDied stores a new best, so
        // Update can count up from it.
        oldBestScore = PlayerPrefs.GetInt("BestScore", 0);
        // "0" marks an id or name the menu has not set yet.
        userId = PlayerPrefs.GetString("UserId", "0");
        userName = PlayerPrefs.GetString("UserName", "0");

    }

    void Update()
    {
        
        if (Input.GetKeyDown(KeyCode.Escape))
            SceneManager.LoadScene("menu");
        
        if ((gameStarted == false) && Input.GetMouseButtonDown(0) == true)
        {
            gameStarted = true;
            beReady.SetActive(false);
        }

        // One stage runs per frame, in order: frame delay, slide the image down, show Restart,
        // count the final score up, then count the best up. Each stage waits for the ones before
        // it to finish.
        if (timeBeforeGameOver > 0)
        {

            // This counts frames, not seconds: 20 of them, set in BirdDied.
            timeBeforeGameOver--;

        }
        else if ((gameOver == true) && GameOverImage.transform.localPosition.y > gameOverImageY)
        {

            // Starting from 400 in steps of 20, the image stops at 20 after 19 frames.
            GameOverImage.transform.localPosition = new Vector2(0, GameOverImage.transform.localPosition.y - gameOverImageDownSpeed);

        }
        else if ((gameOver == true) && Restart.activeSelf == false)
        {
            Restart.SetActive(true);

        } else if ((gameOver == true) && finalScore < score)
        {
            // Steps by 10 while more than 100 behind: for 250 it goes from 0 to 150 in 15 frames,
            // then 1 per frame up to 250.
            if (score - finalScore > 100)
            {
                finalScore = finalScore + 10;
            } else
            {
                finalScore++;
            }
            finalScoreText.text = finalScore.ToString();
        } else if ((gameOver == true) && oldBestScore < score)
        {
            // Only reached when this run beat the previous best. The best counter then rises the
            // same way up to score.
            NewBest.SetActive(true);

            if (score - oldBestScore > 100)
            {
                oldBestScore = oldBestScore + 10;
            }
            else
            {
                oldBestScore++;
            }
            bestScoreText.text = oldBestScore.ToString();
        }
    }

    public void BirdScored()
    {
        // Points after death are ignored, so a column passed while falling cannot change the
        // result.
        if (gameOver)
            return;

        //increase the score
        score++;

        scoreText.text = score.ToString();

        point.Play();
    }

    public void BirdDied()
    {
        gameOver = true;

        //this is used as a timer to delay the GameOverImage moving it down
        //to give time the player, if it is not done the gameOverImage will move straight away
        //value 20, is a random chosen value, can be changed according to the timings you want
        timeBeforeGameOver = 20;

        //saving the best score
        if (score > oldBestScore)
        {
            // The stored best only goes up. oldBestScore is left as it was for the counting in
            // Update.
            PlayerPrefs.SetInt("BestScore", score);
        }

        // Every run is submitted, even a score of 0. The transaction decides whether it enters the
        // table.
        AddScoreToLeaders(userId, userName, score);

        bestScoreText.text = oldBestScore.ToString();

        //score medals
        if (score >= 40)
        {
            // Thresholds are tested highest first, so at most one medal shows: 25 gives silver, 9
            // gives none.
            PlatinumMedal.SetActive(true);
        }
        else if (score >= 30)
        {
            GoldMedal.SetActive(true);
        }
        else if (score >= 20)
        {
            SilverMedal.SetActive(true);
        }
        else if (score >= 10)
        {
            BronzeMedal.SetActive(true);
        }

        //Finally we get the GameOverImage and activate it
        GameOverImage.transform.localPosition = new Vector2(0, 400);
        GameOverImage.SetActive(true);
        ScoreText.SetActive(false);

        // adsCount persists between runs, so the ad is offered every third death. If the ad isn't
        // loaded, the count stays at 2 and the next death tries again.
        int adsCount = PlayerPrefs.GetInt("adsCount", 0);

        if (adsCount < 2)
        {
            PlayerPrefs.SetInt("adsCount", adsCount + 1);
        }
        else
        {
            if (interstitial.IsLoaded())
            {
                interstitial.Show();
                PlayerPrefs.SetInt("adsCount", 0);
            }
        }
    }

    public void AddScoreToLeaders(string id, string name, int score)
    {
        //Array count max scores
        int MaxScores = 10;
        
        FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance, databaseUrl);
        highScoreReference = FirebaseDatabase.DefaultInstance.GetReference("highScore");

        // The callback may run again with newer server data, so it must rely only on mutableData
        // and may first see null.
        highScoreReference.RunTransaction(mutableData =>
        {

            // No data, or a value that isn't a list, reads as null and starts a fresh list.
            List<object> leaders = mutableData.Value as List<object>;

            bool noScoreChanged = false;
            bool scoreChanged = false;

            if (leaders == null)
            {
                leaders = new List<object>();
                scoreChanged = true;
            }
            else
            {
                
                long minScore = int.MaxValue;
                object minVal = null;
                foreach (var child in leaders)
                {

                    // Entries that are not maps, such as empty array slots, are skipped.
                    if (!(child is Dictionary<string, object>))
                        continue;

                    // An entry missing id or score, or holding other types, makes these casts
                    // throw. Stored numbers come back as long.
                    string idData = (string)((Dictionary<string, object>)child)["id"];
                    long scoreData = (long)((Dictionary<string, object>)child)["score"];

                    // Once the player's entry is found, a new score no higher than it leaves
                    // scoreChanged false and the transaction aborts.
                    if (idData == id)
                    {
                        noScoreChanged = true;
                        if (score > scoreData)
                        {
                            // The break right after keeps the loop from going on over the changed
                            // list.
                            leaders.Remove(child);
                            scoreChanged = true;
                            break;
                        }
                    }

                    //finds the min score aka worse score in the Top
                    if (scoreData < minScore)
                    {
                        // The minimum is only used when the player has no entry, and in that case
                        // the loop sees every entry.
                        minScore = scoreData;
                        minVal = child;
                    }
                }

                if (!noScoreChanged)
                {
                    //while the Top is not full the new score just joins it
                    if (mutableData.ChildrenCount < MaxScores)
                    {
                        // ChildrenCount counts stored children, including any skipped above.
                        scoreChanged = true;
                    }
                    else if (minScore >= score)
                    {
                        // A score equal to the lowest does not enter a full table.
                        return TransactionResult.Abort();
                    }
                    else
                    {
                        // Remove the lowest Top score
                        leaders.Remove(minVal);
                        scoreChanged = true;
                    }
                }

            }

            if (scoreChanged)
            {
                // Now we add the new score as a new entry that contains the id, name and score
                Dictionary<string, object> newScoreMap = new Dictionary<string, object>();
                newScoreMap["id"] = id;
                newScoreMap["name"] = name;
                // Written as int and read back as long on the next transaction.
                newScoreMap["score"] = score;
                leaders.Add(newScoreMap);

                // You must set the Value to indicate data at that location has changed.
                mutableData.Value = leaders;

                //return and submit
                return TransactionResult.Success(mutableData);
            }

            //abort transaction
            return TransactionResult.Abort();

        });

    }

    private void RequestInterstitial()
    {
        string adUnitId = "YOUR_INTERSTITIAL_AD_UNIT_ID";
        
        // Initialize an InterstitialAd.
        this.interstitial = new InterstitialAd(adUnitId);

        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder().Build();
  
        // Load the interstitial with the request.
        this.interstitial.LoadAd(request);
    }

    private void OnDestroy()
    {
        //each scene load requests a new ad, so this one is released with the scene
        this.interstitial.Destroy();
    }
}
