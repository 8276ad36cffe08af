using UnityEngine;

public class repeatingBackground : MonoBehaviour
{
    //plane that extends horizontally but with collider.
    //2 of these in tandem to give an infinite loop but sense of movement by moving to the left in same velocity
    //this custom script makes them react so when plan B's collider ends, it is placed right after plain A

    //repeat = colliderwide*planCount, back to the original position
    private BoxCollider2D boxCollider;
    /// <summary>
    /// Read once at start from the box collider, so resizing the collider later has no effect.
    /// </summary>
    private float horizontalLength;

    // Use this for initialization
    void Start()
    {
        //assign the 'collider' variable the box collider componet of this object, so we can get the size o the plane.
        boxCollider = GetComponent<BoxCollider2D>();
        //when reposition only defines the horizontalsize = X
        horizontalLength = boxCollider.size.x;
    }

    // Update is called once per frame
    void Update()
    {
        //verifica if the trasform posx of the plain is < to minus horizontal lenght, to repositionate it
        if (transform.position.x < -horizontalLength)
        {

            repositionBackground();

        }
    }

    //when is in end, it repositions, making it work like a loop
    private void repositionBackground()
    {

        //for a perfect loop
        Vector2 theOffset = new Vector2(horizontalLength * 2, 0); //hor*2 because to reposition makes 2 planes next to eatch other

        // Jumping two widths puts this tile right after its partner, which assumes exactly two
        // tiles of equal width. Adding to the current position keeps any overshoot so the seams
        // stay aligned: with width 20, a tile at -20.1 moves to 19.9.
        transform.position = (Vector2)transform.position + theOffset;

    }
}
