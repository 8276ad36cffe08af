using UnityEngine;

public class Bird : MonoBehaviour
{
    private float upForce = 68.5f;
    private bool rotateUp = true;
    private float upRotateAngle = 10;
    private float DownRotateAngle = 330;
    private float upRotateAnglePF = 50f;
    private float DownRotateAnglePF = -7f;
    private float stayUpTime = 0.5f;

    private AudioSource wing;
    private AudioSource die;
    private AudioSource hit;
    private AudioSource swoosh;

    private bool isDead;
    private Rigidbody2D rg2d;
    private Animator anim;

    private bool rotateDown;
    private float rotateUpTime;
    private int currentAngle;
    private float accelerationTime;

    private bool moveStarted;

    // Use this for initialization
    void Start()
    {

        // Relies on the order of AudioSource components on the object: swoosh, wing, hit, die.
        // With fewer than four AudioSources this throws.
        AudioSource[] audio = GetComponents<AudioSource>();
        swoosh = audio[0];
        wing = audio[1];
        hit = audio[2];
        die = audio[3];

        rg2d = GetComponent<Rigidbody2D>();
        anim = GetComponentInChildren<Animator>();
    }

    // Update is called once per frame
    void Update()
    {

        // moveStarted latches, so the start trigger, gravity and first push happen once per run.
        if (GameControl.instance.gameStarted && !moveStarted)
        {
            anim.SetTrigger("startFly");
            moveStarted = true;
            rg2d.gravityScale = 1.6f;
            rg2d.AddForce(new Vector2(0, upForce));

            swoosh.Play();
            wing.Play();
        }

        if (!isDead && GameControl.instance.gameStarted)
        {

            // eulerAngles.z is always in [0, 360), so a nose-down tilt reads near 360 and never
            // negative. Both angle windows below depend on that.
            currentAngle = (int)transform.eulerAngles.z;

            //move up when touch the screen
            if (Input.GetMouseButtonDown(0))
            {

                // Clearing velocity first makes every flap rise the same amount, however fast the
                // bird was falling.
                rg2d.velocity = Vector2.zero;
                rg2d.AddForce(new Vector2(0, upForce));
                anim.SetTrigger("Flap");
                wing.Play();

                rotateUp = true;
                rotateDown = false;

                //reset the timer for rotate down
                rotateUpTime = 0;

                //reset acceleration
                accelerationTime = 0;

            }

            //roatate up
            if (rotateUp)
            {
                rotateUpTime += Time.deltaTime;
                accelerationTime += Time.deltaTime;

                // Up-tilt applies only between 0 and 10 degrees or anywhere from 180 to 360, so
                // the nose stops rising just past 10 degrees.
                if ((currentAngle >= 0 && currentAngle <= upRotateAngle) ||
                     (currentAngle >= 180 && currentAngle <= 360))
                {
                    // Turn per frame is elapsed time times 50: 0.1 s after a tap a frame adds 5
                    // degrees, so the last step can pass the 10 degree limit.
                    transform.Rotate(0, 0, ((accelerationTime) * upRotateAnglePF));
                }

                //when it reaches stayUpTime turn rotation off, and turn down rotation on
                if (rotateUpTime >= stayUpTime)
                {

                    rotateUp = false;
                    rotateDown = true;

                    //reset acceleration
                    accelerationTime = 0;
                }
                //when downRotate
            }
            else if (rotateDown)
            {

                // Down-tilt continues while the angle is from 0 to 180 or at least 330, so the
                // nose stops dropping near -30 degrees.
                if ((currentAngle >= DownRotateAngle && currentAngle <= 360) ||
                    (currentAngle <= 180 && currentAngle >= 0))
                {

                    accelerationTime += Time.deltaTime;
                    // The turn grows with time: 0.4 s into the fall a frame turns -2.8 degrees.
                    transform.Rotate(0, 0, ((accelerationTime) * DownRotateAnglePF));
                }

            }

        }
    }

    void OnCollisionEnter2D()
    {

        //Firing the death trigger
        //changing velocity to zero vector
        //making angular velocity (means rotation) to zero
        //isDead, true that bird is dead

        anim.SetTrigger("Die");
        rg2d.velocity = Vector3.zero;
        rg2d.angularVelocity = 0;
        // Being kinematic keeps gravity and further hits from moving the body after death.
        rg2d.isKinematic = true;
        isDead = true;
        hit.Play();
        die.Play();

        //function that tells the GameControlerScript that the bird has Died
        //this fuction is in the GameControlerScript and is a public void function with no return type
        GameControl.instance.BirdDied();
    }
}
