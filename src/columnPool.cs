using UnityEngine;

/// <summary>
/// Five columns are reused in turn, and each spawn moves the one used five spawns earlier. At 2 to
/// 3 s per spawn that is 10 to 15 s later, by which time it has scrolled at least 18 units left of
/// x 5.
/// </summary>
public class columnPool : MonoBehaviour
{
    public GameObject columnPrefab;                     //prefab used to create the column objects
    private GameObject[] columns;                       //array to store all generated column objects
    private int columnPoolSize = 5;                     //how many columns will be created

    private float columnMin = -2.6f;                    //to set a min and max height to the column
    private float columnMax = 2.0f;

    private float timeSinceLastSpawned;                 //aux var to meaure time elapsed since last generated column
    private int currentColumn = 0;                      //aux que para saber que columnas se han ido generando

    /// <summary>
    /// Unused columns wait here, out of view.
    /// </summary>
    private Vector2 objectPoolPosition = new Vector2(-15, -25);     //discard position, -15 x-axis, -25 y-axis
    private float spawnXPosition = 5f;                  //position that the column will be created
    private float spawnYPosition;                       //get random Y position when the column is lunched

    private float rateMax = 3f;                         //aux to set a random event between 2 and 3 sec
    private float rateMin = 2f;
    /// <summary>
    /// Starts at 0, so the first column appears on the first frame after the game starts.
    /// </summary>
    private float spawnRate;                            //aux to get the random time generated


    // Use this for initialization
    void Start()
    {
        //Array de column con la poolSize que hayamos fijado saber las posiones q hay
        columns = new GameObject[columnPoolSize];

        for (int i = 0; i < columnPoolSize; i++)
        {

            //Creacion de los objetos column en la posicion de descarte...
            //En este caso no interesa localizarlos aún en la pantalla de visualización...
            columns[i] = Instantiate(columnPrefab, objectPoolPosition, Quaternion.identity);
        }
    }

    // Update is called once per frame
    void Update()
    {

        // The timer runs before start and after game over too. Spawning is gated only by the
        // condition below, and each new interval is drawn between 2 and 3 s.
        timeSinceLastSpawned += Time.deltaTime;

        //storing the time passed since the last column was spawned.
        if (GameControl.instance.gameOver == false &&
            timeSinceLastSpawned >= spawnRate &&
                GameControl.instance.gameStarted == true)
        {

            //get random values between the max and min defined rates
            //setting a new spawn rate
            spawnRate = Random.Range(rateMin, rateMax);
         
            //reseting the time spent since last spawn, so to start all again
            timeSinceLastSpawned = 0;
            
            //getting a random Y value between column max and min y value
            spawnYPosition = Random.Range(columnMin, columnMax);

            //creating the column, by changing the position of the prefab, in its current position in the array
            //and setting the Y position
            columns[currentColumn].transform.position = new Vector2(spawnXPosition, spawnYPosition);

            //increse the current column to the next one in the array
            currentColumn++;

            //at the end of the array
            if (currentColumn >= columnPoolSize)
            {
                //back to the start
                currentColumn = 0;
            }
        }

    }
}
