/*
 * Moves the object each frame toward its target at Speed units per second; PassengersWalk picks
 * the first active object tagged BusDoor as that target.
 */
using UnityEngine;

public class MoveTowardsBus : MonoBehaviour
{
    public float Speed = 1.5f;
    Transform Target;

    public void PassengersWalk()
    {
        NewTarget(GameObject.FindGameObjectWithTag("BusDoor").transform);
    }

    public void NewTarget(Transform target)
    {
        Target = target;
    }

    void Update()
    {
        if (Target != null)
        {
            transform.position = Vector3.MoveTowards(transform.position, Target.position, Speed * Time.deltaTime);
        }
    }
}
