using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Proyecto26;
using System;
using Firebase.Database;

public class HighScoreTable : MonoBehaviour
{

    private Transform entryContainer;
    private Transform entryTemplate;
    private Transform entryPanel;

    private List<HighScoreEntry> highScoreEntryList;
    private List<Transform> highScoreEntryTransformList;
    private bool dataIsAvailable;

    //address of the scores database
    public string databaseUrl = "https://scores-db.example/";

    /// <summary>
    /// Panel, highScoreEntryContainer and highScoreEntryTemplate must exist under these names. If
    /// one is missing, Find returns null and the next line throws.
    /// </summary>
    void Awake()
    {
        //Referencia a todo la pagina de la tabla
        entryPanel = transform.Find("Panel");
        //Referencia al container de la lista de los records
        entryContainer = entryPanel.Find("highScoreEntryContainer");
        //Plantilla que se usará para poder rellenar los record en la tabla
        entryTemplate = entryContainer.Find("highScoreEntryTemplate");

        //Ya que la template no nos interesa visualmente, podemos quitarla, mas adelante se realizaran copias para rellenar la tabla
        entryTemplate.gameObject.SetActive(false);

        // Loading starts here. The table is drawn later from Update, once every request has
        // finished.
        getHighScoreData();

    }

    void Update()
    {
        if (dataIsAvailable)
        {
            sortHighScoreList();
        }
        // Cleared every frame, so each finished load builds the rows only once.
        dataIsAvailable = false;
    }

    private void getHighScoreData()
    {
        //inicializa una lista
        highScoreEntryList = new List<HighScoreEntry>();
        int totalNumber = 10;
        dataIsAvailable = false;
        int counter = 0;

        //por cada record que tenemos, añadimos a la lista cada record
        for (int i = 0; i < totalNumber; i++)
        {
            // One request goes out per slot, 0 to 9, matching the ten entries GameControl keeps.
            // Replies arrive in any order, so the list stays unsorted until sortHighScoreList.
            RestClient
            .Get<HighScoreEntry>(databaseUrl + "highScore/" + (i) + ".json")
            .Then(response =>
            {
                //an empty slot comes back as null
                if (response != null)
                    highScoreEntryList.Add(response);
            })
            .Finally(() =>
            {
                //a failed request counts too, so the table still shows
                counter++;
                // Only the last request to finish sets the flag, whether it succeeded or failed.
                if (counter == totalNumber)
                {
                    dataIsAvailable = true;
                }
            });
        }
    }

    /// <summary>
    /// Sorts descending by swapping in place, and ties keep no set order. Rows are created after
    /// sorting because each row's position comes from its list index.
    /// </summary>
    private void sortHighScoreList()
    {
        //Ordenamos por ordem descendonte la lista
        for (int i = 0; i < highScoreEntryList.Count; i++)
        {
            for (int j = i + 1; j < highScoreEntryList.Count; j++)
            {
                //comparando que i > j en records, para hacer el cambio
                if (highScoreEntryList[j].score > highScoreEntryList[i].score)
                {
                    //creamos aux temporal para hacer el cambio
                    HighScoreEntry tmp = highScoreEntryList[i];
                    highScoreEntryList[i] = highScoreEntryList[j];
                    highScoreEntryList[j] = tmp;
                }
            }
        }

        highScoreEntryTransformList = new List<Transform>();
        foreach (HighScoreEntry highScoreEntry in highScoreEntryList)
        {
            CreateHighScoreEntryTransform(highScoreEntry, entryContainer, highScoreEntryTransformList);
        }
    }

    private void CreateHighScoreEntryTransform(HighScoreEntry highScoreEntry, Transform container, List<Transform> transformList)
    {
        float templateHeight = 40f;

        //creamos variable transform que es a copia del container, pasandole la plantilla
        Transform entryTransform = Instantiate(entryTemplate, container);

        RectTransform entryRectTransform = entryTransform.GetComponent<RectTransform>();
        // Each row sits 40 units below the last, so the fourth is at -120.
        entryRectTransform.anchoredPosition = new Vector2(0, -templateHeight * transformList.Count);

        //visualmente le pasamos la información de la copia creada
        entryTransform.gameObject.SetActive(true);

        int rank = transformList.Count + 1;
        string rankString;
        // Ranks 4 to 10 fall through to default, giving "4TH" and so on.
        switch (rank)
        {
            default:
                rankString = rank + "TH"; break;

            case 1: rankString = "1ST"; break;
            case 2: rankString = "2ND"; break;
            case 3: rankString = "3RD"; break;
        }

        //getting the score and name for the leaderboard
        int highScore = highScoreEntry.score;
        string name = highScoreEntry.name;

        //set the positions text
        entryTransform.Find("tempPosText").GetComponent<Text>().text = rankString;
        entryTransform.Find("tempScoreText").GetComponent<Text>().text = highScore.ToString();
        entryTransform.Find("tempNameText").GetComponent<Text>().text = name;

        transformList.Add(entryTransform);
    }

    /// <summary>
    /// Field names must match the stored keys id, score and name for the response to fill them.
    /// </summary>
    public class HighScoreEntry
    {
        public string id;
        public int score;
        public string name;

        public void setId(string newId)
        {
            id = newId;
        }

        public void setScore(int newScore)
        {
            score = newScore;
        }

        public void setName(string newName)
        {
            name = newName;
        }
    }

}
