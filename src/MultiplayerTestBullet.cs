/*
 * Moves the object toward destination at speed units per second and destroys it once the squared
 * distance drops below 0.001, about 0.03 units.
 */
using UnityEngine;

public class MultiplayerTestBullet : MonoBehaviour
{
    public Vector3 destination;
    public float speed;

    void Update()
    {
        transform.position = Vector3.MoveTowards(transform.position, destination, speed * Time.deltaTime);

        if ((transform.position - destination).sqrMagnitude < 0.001f)
        {
            GameObject.Destroy(gameObject);
        }
    }
}
