/*
 * Arrow is a physics projectile that removes itself after five seconds. Its shooter sets Damage
 * before launch. When it enters an "Enemy" trigger it sticks to that object and damages it, and
 * touching "Battle ground" removes it.
 */
using UnityEngine;

public class Arrow : MonoBehaviour
{
    private float _damage;
    private Rigidbody _body;

    public Rigidbody Body
    {
        get
        {
            // The Unity null check also refetches the Rigidbody if the cached one was destroyed.
            if (!_body)
                _body = GetComponent<Rigidbody>();

            return _body;
        }
    }

    public float Damage
    {
        get { return _damage; }
        set { _damage = value; }
    }

    void Start()
    {
        Destroy(gameObject, 5);
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Enemy")
        {
            // Stopping and making the body kinematic before parenting lets the arrow ride along
            // with the target instead of falling.
            Body.velocity = Vector3.zero;
            Body.isKinematic = true;

            transform.parent = other.gameObject.transform;
            Character c = other.GetComponent<Character>();
            if (c)
            {
                c.Damage(_damage, transform.position, 0, 0, 0, null, false);
            }
        }
        else if (other.gameObject.tag == "Battle ground")
        {
            Destroy(gameObject);
        }
    }
}
