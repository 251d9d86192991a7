/*
 * When a 2D trigger collider tagged "STGBullet" enters this object's trigger, destroys both the
 * bullet and this object; colliders with other tags are ignored.
 */
using UnityEngine;

namespace Gemini
{
    public class ShootingObjectRemover : MonoBehaviour
    {
        private void OnTriggerEnter2D(Collider2D coll)
        {
            if (coll.gameObject.tag == "STGBullet")
            {
                Destroy(coll.gameObject);
                Destroy(gameObject);
            }
        }
    }
}
