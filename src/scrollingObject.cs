using UnityEngine;

public class scrollingObject : MonoBehaviour
{

    private Rigidbody2D rb2d;
    private bool moveStarted;

    void Start()
    {
        rb2d = GetComponent<Rigidbody2D>();
    }

    // Update is called once per frame
    void Update()
    {
        // Checked first, so a finished game stops the object every frame and overrides the start
        // below.
        if (GameControl.instance.gameOver == true)
        {
            //0 x speed and 0 y speed stops the object
            rb2d.velocity = Vector2.zero;
        }
        else
        {
            if (GameControl.instance.gameStarted && !moveStarted)
            {
                //gets the object to move in the left direction at the same speed(settings on the GameControlerScript > scrollSpeed)
                //0 is the y axis, no movement in y axis
                rb2d.velocity = new Vector2(GameControl.instance.scrollSpeed, 0);
                // Velocity is set only once; nothing here reapplies it.
                moveStarted = true;
            }
        }
    }
}
