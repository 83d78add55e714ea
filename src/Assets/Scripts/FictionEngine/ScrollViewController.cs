/*
 * Empty MonoBehaviour that defines no fields or methods and adds no behaviour.
 */
using UnityEngine;

public class ScrollViewController : MonoBehaviour
{
}
