using UnityEngine;

public class CashItem : MonoBehaviour { // class

    // step 0 not animate, 1 move up, 2 go to bank.
    private int step;
    private double cash;

    // speed.
    [SerializeField]
    private float lastSpeed;
    [SerializeField]
    private float firstSpeed;
    private float speed;

    private Vector3 firstTarget;
    private Transform lastTarget;


    public void Initialize(double cash, Vector3 firstTarget, Transform lastTarget) {
        this.cash = cash;
        this.lastTarget = lastTarget;
        this.firstTarget = firstTarget;
        // Reset on every Initialize, since a pooled item keeps lastSpeed from its previous flight.
        speed = firstSpeed;
        step = 1;
    }

    void Update() {

        if (step == 0) {
            return; // not animate.
        }

        // go up.
        else if (step == 1) {
            // Animate to first target.
            transform.position = Vector3.Slerp(transform.position, firstTarget, Time.deltaTime * speed);

            // if close to target.
            if (Vector3.Distance(transform.position, firstTarget) < 0.2f) {
                // Slerp moves a fraction of the remaining gap each frame and never quite arrives;
                // this 0.2 distance check is what ends the leg.
                speed = lastSpeed;
                step = 2;
            }
        }

        // comback to bank.
        else if (step == 2) {
            // Animate to last target.
            transform.position = Vector3.Slerp(transform.position, lastTarget.position, Time.deltaTime * speed);

            // if close to target.
            if (Vector3.Distance(transform.position, lastTarget.position) < 0.2f) {
                // Step goes to 0 first so the cash is credited only once.
                step = 0;
                Controller.instance.SetCash(cash);
                Sound.instance.Play(Constant.cash);
                gameObject.SetActive(false); // use for pool.
            }
        }
    }
}
