using UnityEngine;

public class column : MonoBehaviour
{
    private Rigidbody2D rb2d;

    private float columnVerticalSpeed = .9f;

    //This are the maximum height for the column for UP-Down movement.
    //you can also maximeze or narrow the difference accordingly.
    private float maxHeight = +2f;
    /// <summary>
    /// This matches columnPool's spawn range of -2.6 to 2, so a fresh column starts inside these
    /// bounds.
    /// </summary>
    private float minHeight = -2.6f;
    private bool moveStarted;

    // Use this for initialization
    void Start()
    {
        //Rigidbody2d property attach to the column
        //by default starting speed is 0,0
        rb2d = GetComponent<Rigidbody2D>();
    }

    // Update is called once per frame
    void Update()
    {
        // The column starts moving upward once. After that, its velocity changes only at the
        // bounds.
        if (GameControl.instance.gameStarted && !moveStarted)
        {
            //0.9 is the speed applied vertically
            rb2d.velocity = new Vector2(GameControl.instance.scrollSpeed, columnVerticalSpeed);
            moveStarted = true;
        }

        if (GameControl.instance.gameStarted)
        {
            if (GameControl.instance.gameOver)
            {
                // Runs every frame after game over, so the column stays still.
                rb2d.velocity = Vector2.zero;
            }
            else
            {
                // Direction flips only on reaching a bound, so the column sweeps between -2.6 and
                // 2 at 0.9 per second.
                if (transform.position.y >= maxHeight)
                {

                    rb2d.velocity = new Vector2(GameControl.instance.scrollSpeed, -columnVerticalSpeed);

                }
                else if (transform.position.y <= minHeight)
                {

                    rb2d.velocity = new Vector2(GameControl.instance.scrollSpeed, columnVerticalSpeed);

                }
            }
        }
    }

    /// <summary>
    /// Each time the bird enters this trigger it scores one point; leaving does nothing.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {

        //the gameObject is the column
        //if the column collides with the Bird, at this point trigger will fire and call the BirdScored() function from GameControlerScript
        if (other.GetComponent<Bird>() != null)
        {

            //this function is a public void function from GameControlScript
            GameControl.instance.BirdScored();

        }

    }
}
