// Stand-in for NGUI (UIFont): a bitmap font asset, held by reference only.
using UnityEngine;

public class UIFont : MonoBehaviour
{
}
