/*
 * Declares a MonoBehaviour with no fields, methods or behaviour.
 */
using UnityEngine;

public class ForceWinMission : MonoBehaviour
{
}
