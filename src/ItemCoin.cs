/*
 * A pickup that spins while visible; when a Player-tagged collider enters its trigger, it disables
 * its collider, broadcasts its points as an OnCoinPickUp message, then shrinks to zero and
 * deactivates itself.
 */
using UnityEngine;

public class ItemCoin : MonoBehaviour, IItemPickable, IItemRotatable
{
    protected Transform Transform;
    protected Collider Collider;
    protected Renderer renderer;

    public int GrantedPoints = 10;

    void Start () 
    {
        //Set up references
        this.Transform = this.transform;
        this.Collider = GetComponent<Collider> ();
        this.renderer = GetComponent<Renderer>();
    }

    void OnTriggerEnter(Collider col)
    {
        if (col.tag == "Player")
        {
            OnPick();
        }
    }

    void FixedUpdate ()
    {
        // Turns one degree per physics step, and only while some camera renders it.
        if (this.renderer.isVisible) RotateBy (1.0f);
    }

    public void OnPick()
    {
        // Turned off first so that a repeated trigger entry during the shrink tween cannot grant
        // the points again.
        this.Collider.enabled = false;
        com.ootii.Messages.MessageDispatcher.SendMessage(this, "OnCoinPickUp", GrantedPoints, 0f);
        Scale(0.0f);
    }

    public void RotateBy(float angle)
    {
        Transform.localEulerAngles += new Vector3(0.0f, angle, 0.0f);
    }

    public void Scale(float size)
    {
        TweenScale.Begin(Transform.gameObject, 0.15f, new Vector3(size, size, size)).SetOnFinished(delegate
        {
            this.gameObject.SetActive(false);
        });
    }
}
