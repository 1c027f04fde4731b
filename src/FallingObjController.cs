/*
 * Animates one falling decoration. Start reads fall and sway speeds from the open event and
 * randomises size, opacity, mirroring and sway phase. Update then moves the object sideways,
 * reversing direction at random bounds, and downward. The object destroys itself once it drops
 * below y = -5.
 */
using UnityEngine;

public class FallingObjController : MonoBehaviour {

    private int StartCount;
    private int MaxCount;
    private int MinCount;
    private float FallSpeed = -0.06f;
    private float ShakeSpeed = 0.005f;

    private int ShakeCount = 1;

    // Use this for initialization
    void Start () {

        FallSpeed = EventManager.Instance.OpenEventData.falling_obj.FallSpeed;
        ShakeSpeed = EventManager.Instance.OpenEventData.falling_obj.ShakeSpeed;

        // Sets the sway half-width in frames: the integer Range excludes the upper bound, so n
        // runs from 10 to 49 and the counter swings between -n and n.
        int n = Random.Range(10, 50);
        MaxCount = n;
        MinCount = -n;

        float density = Random.Range(0.3f, 1.0f);
        float red = 1.0f;
        float green = 1.0f;
        float blue = 1.0f;
        float alpha = 1.0f;

        // Larger objects are more opaque and fall more slowly. Density 0.9 keeps alpha 1 at 20% of
        // the event fall speed, 0.6 gives alpha 0.7 at 30%, and 0.4 gives alpha 0.5 at 40%; since
        // density never drops below 0.3, one branch always applies.
        if (density >= 0.8f)
        {
            alpha = 1.0f;
            FallSpeed = FallSpeed * 0.2f;
        }
        else if (density >= 0.5f)
        {
            alpha = 0.7f;
            FallSpeed = FallSpeed * 0.3f;
        }
        else if (density >= 0.3f)
        {
            alpha = 0.5f;
            FallSpeed = FallSpeed * 0.4f;
        }

        // Density also serves as the uniform scale, so it sets the size too.
        float x = density;
        float y = density;

        //x 反転
        int num = Random.Range(0, 2);
        if (num == 1)
        {
            x = -density;
        }

        Vector3 scale = new Vector3(x, y);
        transform.localScale = scale;


        this.GetComponent<SpriteRenderer>().color = new Color(red, green, blue, alpha);

        // A random starting phase keeps objects spawned together from swaying in step.
        StartCount = Random.Range(MinCount, MaxCount);

    }
	
	// Update is called once per frame
	void Update () {


        StartCount += ShakeCount;

        // The counter moves one step per frame, and when it passes either bound both the step and
        // the horizontal speed flip. With n=10, reaching 11 turns it back, and it then runs down
        // to -11 and turns again.
        if (StartCount> MaxCount || StartCount<MinCount)
        {
            ShakeCount = -ShakeCount;
            ShakeSpeed = -ShakeSpeed;
        }


        // Sway is applied in world space with z forced to 0, while the fall uses Translate in
        // local space; both advance once per frame, so speed follows frame rate.
        this.transform.position = new Vector3(transform.position.x + ShakeSpeed,transform.position.y, 0);

		this.transform.Translate (0, FallSpeed, 0);

		if (this.transform.position.y < -5.0f) {

			Destroy (this.gameObject);
		}
	}
}
